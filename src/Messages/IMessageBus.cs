/*
 * Contract for publishing messages and subscribing handlers by message type.
 */
using System;

namespace GalsaNia.Core.Messages
{
	public interface IMessageBus
	{
		MessageSubscriptionToken Subscribe<T>(Action<T> handler);

		void Publish<T>(T message);
	}
}
