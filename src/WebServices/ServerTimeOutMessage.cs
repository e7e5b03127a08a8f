/*
 * Bus message telling listeners that the server stopped answering (false) or came back (true), as
 * WebMessageManager publishes it.
 */
using GalsaNia.Core.Messages;

namespace GalsaNia.Core.WebServices
{
	public class ServerTimeOutMessage : MessageBase
	{
		public bool ConnectionEstablished
		{
			get;
			private set;
		}

		public ServerTimeOutMessage(object sender, bool connectionEstablished)
			: base(sender)
		{
			ConnectionEstablished = connectionEstablished;
		}
	}
}
