/*
 * Reports an entity's move with its anchor cell before and after and the cells it covered before;
 * the fields match the arguments of ISpatialStateListener.OnSpatialMoved one for one.
 */
using System.Collections.Generic;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;

namespace GalsaNia.Core.Messages
{
	public class EntityMovedMessage : MessageBase
	{
		public GameEntity Entity
		{
			get;
			private set;
		}

		public Cell OldCell
		{
			get;
			private set;
		}

		public Cell NewCell
		{
			get;
			private set;
		}

		public IEnumerable<Cell> OldOccupiedCells
		{
			get;
			private set;
		}

		public EntityMovedMessage(object sender, GameEntity entity, Cell oldCell, Cell newCell, IEnumerable<Cell> oldOccupiedCells)
			: base(sender)
		{
			Entity = entity;
			OldCell = oldCell;
			NewCell = newCell;
			OldOccupiedCells = oldOccupiedCells;
		}
	}
}
