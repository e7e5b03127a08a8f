/*
 * Declares the position contract of an entity: a float X and Y whose whole cell is Cell, a
 * footprint held as LocalCells around that anchor and as OccupiedCells on the world grid, plus
 * Rotation and Scale. Move and MoveTo shift it, RotateAround turns it, Init and Reset replace the
 * footprint, and ToGlobal and ToLocal convert cells between the two frames.
 */
using System.Collections.Generic;

namespace GalsaNia.Core.Game.Entities.Modules
{
    /// <summary>
    /// Where an entity stands: its anchor cell with a sub-cell offset, and the cells it occupies.
    /// </summary>
    public interface ISpatialModule : IGameEntityModule
    {
        Cell Cell { get; }

        int StateRevision { get; }

        float Rotation { get; set; }

        float Scale { get; set; }

        Cell CenterCell { get; }

        float X { get; }

        float Y { get; }

        CellSet LocalCells { get; }

        CellSet OccupiedCells { get; }

        void SilentMoveTo(float x, float y);

        void MoveTo(Cell cell);

        void MoveTo(float x, float y);

        void Move(float dx, float dy);

        void Init(float x, float y, CellSet localOccupiedCells);

        void Reset(float x, float y, CellSet localOccupiedCells);

        void RotateAround(float rotX, float rotY, float rotation);

        bool Occupies(Cell cell);

        void AddGlobalOccupiedCells(CellSet cells);

        void RemoveGlobalOccupiedCells(CellSet cells);

        IEnumerable<Cell> ToGlobal(IEnumerable<Cell> cells);

        Cell ToGlobal(Cell cell);

        IEnumerable<Cell> ToLocal(IEnumerable<Cell> cells);

        Cell ToLocal(Cell cell);
    }
}
