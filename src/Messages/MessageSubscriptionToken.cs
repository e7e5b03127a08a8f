using System;

namespace GalsaNia.Core.Messages
{
	/// <summary>
	/// Disposing it ends the one subscription it was returned for.
	/// </summary>
	public class MessageSubscriptionToken : IDisposable
	{
		private readonly Action _unsubscribe;

		public MessageSubscriptionToken(Action unsubscribe)
		{
			_unsubscribe = unsubscribe;
		}

		public void Dispose()
		{
			_unsubscribe();
		}
	}
}
