/*
 * Carries a batch of entities just added to a manager and the layer named for that batch.
 */
using GalsaNia.Core.Game.Entities;

namespace GalsaNia.Core.Messages
{
	public class EntitiesAddedMessage : MessageBase
	{
		public GameEntity[] Entities
		{
			get;
			private set;
		}

		public string Layer
		{
			get;
			private set;
		}

		public EntitiesAddedMessage(object sender, GameEntity[] entities, string layer)
			: base(sender)
		{
			Entities = entities;
			Layer = layer;
		}
	}
}
