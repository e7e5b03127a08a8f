/*
 * Carries the array of entities that one call removed from a manager.
 */
using GalsaNia.Core.Game.Entities;

namespace GalsaNia.Core.Messages
{
	public class EntitiesRemovedMessage : MessageBase
	{
		public GameEntity[] Entities
		{
			get;
			private set;
		}

		public EntitiesRemovedMessage(object sender, GameEntity[] entities)
			: base(sender)
		{
			Entities = entities;
		}
	}
}
