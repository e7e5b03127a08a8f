/*
 * Creates web messages for its endpoint and queues each with its callback.
 */
namespace GalsaNia.Core.WebServices
{
	public interface IRemoteServices
	{
		string Endpoint
		{
			get;
		}

		WebMessage CreateMessage();

		void QueueMessage(IAsyncCall call, WebMessage message);
	}
}
