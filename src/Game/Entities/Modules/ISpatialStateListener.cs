using System.Collections.Generic;

namespace GalsaNia.Core.Game.Entities.Modules
{
    /// <summary>
    /// A module told when its entity's spatial module moves, turns or changes its shape.
    /// </summary>
    public interface ISpatialStateListener
    {
        void OnSpatialMoved(Cell old, Cell @new, IEnumerable<Cell> oldOccupiedCells);

        void OnSpatialRotated(IEnumerable<Cell> oldOccupiedCells, float rotation);

        void OnDeformed(IEnumerable<Cell> oldOccupiedCells);
    }
}
