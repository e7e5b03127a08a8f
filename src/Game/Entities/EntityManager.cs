/*
 * Extends the base entity manager so adds and removes through these overrides are also published
 * on the message bus. Each input is turned into an array once, so a lazy sequence is enumerated a
 * single time and the same array reaches both the base manager and the message.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Messages;

namespace GalsaNia.Core.Game.Entities
{

	/// <summary>
	/// Wrapper of SilentEntityManager to make it send EntitiesAdded
	/// and EntitiesRemoved messages.
	/// </summary>
	public class EntityManager : SilentEntityManager
	{
		private readonly IMessageBus _messageBus;


		public EntityManager(IMessageBus messageBus) : base(messageBus)
		{
			this._messageBus = messageBus;
		}


		public override void AddEntities(IEnumerable<GameEntity> entities, string layer = "GameObject")
		{
			var entitiesAsArray = entities as GameEntity[] ?? entities.ToArray();
			base.AddEntities(entitiesAsArray, layer);
			this._messageBus.Publish(
				new EntitiesAddedMessage(this, entitiesAsArray, layer));
		}

		public override void RemoveEntities(IEnumerable<GameEntity> entities)
		{
			var entitiesAsArray = entities as GameEntity[] ?? entities.ToArray();
			// Removals are published before the base removal runs, while additions are published
			// after it, so handlers of either message run while the entities are still registered.
			this._messageBus.Publish(new EntitiesRemovedMessage(this, entitiesAsArray));
			base.RemoveEntities(entitiesAsArray);
		}
	}
}
