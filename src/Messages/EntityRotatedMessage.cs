/*
 * Reports that an entity turned, with the cells it covered before; unlike OnSpatialRotated it
 * carries no rotation angle.
 */
using System.Collections.Generic;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;

namespace GalsaNia.Core.Messages
{
	public class EntityRotatedMessage : MessageBase
	{
		public GameEntity Entity
		{
			get;
			private set;
		}

		public IEnumerable<Cell> OldOccupiedCells
		{
			get;
			private set;
		}

		public EntityRotatedMessage(object sender, GameEntity entity, IEnumerable<Cell> oldOccupiedCells)
			: base(sender)
		{
			Entity = entity;
			OldOccupiedCells = oldOccupiedCells;
		}
	}
}
