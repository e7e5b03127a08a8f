namespace GalsaNia.Core.WebServices
{
	/// <summary>
	/// Handed in by the game: the transport that sends messages and gives them back answered, with
	/// their result, or with a failed status and an error.
	/// </summary>
	public interface IWebMessageQueue
	{
		int Timeout
		{
			set;
		}

		int MaxTimeout
		{
			set;
		}

		bool DebugSession
		{
			set;
		}

		string SessionId
		{
			set;
		}

		void Init();

		void Send(WebMessage message);

		bool HasNewMessages();

		WebMessage Receive();

		void Reset();
	}
}
