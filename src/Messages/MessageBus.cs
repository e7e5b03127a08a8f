using System;
using System.Collections.Generic;

namespace GalsaNia.Core.Messages
{
	/// <summary>
	/// Hands each published message to the handlers subscribed to its type, in subscription order.
	/// </summary>
	public class MessageBus : IMessageBus
	{
		private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

		public MessageSubscriptionToken Subscribe<T>(Action<T> handler)
		{
			List<Delegate> handlers;
			if (!_handlers.TryGetValue(typeof(T), out handlers))
			{
				handlers = new List<Delegate>();
				_handlers.Add(typeof(T), handlers);
			}
			handlers.Add(handler);
			return new MessageSubscriptionToken(() => handlers.Remove(handler));
		}

		public void Publish<T>(T message)
		{
			List<Delegate> handlers;
			if (!_handlers.TryGetValue(typeof(T), out handlers))
			{
				return;
			}
			// A copy, so a handler may end its subscription while the message is delivered.
			foreach (Action<T> handler in handlers.ToArray())
			{
				handler(message);
			}
		}
	}
}
