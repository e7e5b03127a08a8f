/*
 * Base class for bus messages, keeping the object that sent each.
 */
namespace GalsaNia.Core.Messages
{
	public class MessageBase
	{
		public object Sender
		{
			get;
			private set;
		}

		public MessageBase(object sender)
		{
			Sender = sender;
		}
	}
}
