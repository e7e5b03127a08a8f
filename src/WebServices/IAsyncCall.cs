/*
 * Receives a queued web call's outcome: result text, error or timeout.
 */
namespace GalsaNia.Core.WebServices
{
	public interface IAsyncCall
	{
		void HandleResult(WebMessage message, string resultText);

		void HandleError(string errorText);

		void HandleTimeout(WebMessage message, string errorText);
	}
}
