/*
 * Tracks an entity's position as an integer cell plus a fractional offset within that cell. It
 * keeps one occupied-cell set, stored exactly as given and returned both as local and as occupied
 * cells. Move, MoveTo, Init and Reset normalise the offset into the cell. Each reported change
 * bumps StateRevision and notifies every ISpatialStateListener module of the owner. Rotation and
 * scale are only stored, while SilentMoveTo, RotateAround and the global-cell edits change
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.Core.Game.Entities.Modules
{
    /// <summary>
    /// For entities that do not have sizes - only one dummy cell for localCells
    /// </summary>
    public class SimpleSpatialModule : ISpatialModule, IGameEntityModule
    {
        static public int InstanceCount = 0;

        /// <summary>
        /// The integer cell of the position. It is Cell.Empty until a move, Init or Reset places
        /// it.
        /// </summary>
        public Cell Cell { get; private set; }

        /// <summary>
        /// Incremented before each move or deform notification, so any value cached against it goes
        /// stale on every reported change.
        /// </summary>
        public int StateRevision { get; private set; }

        /// <summary>
        /// Fractional part of the position inside Cell. After each normalisation it lies in [0,1),
        /// and X and Y add it to the cell coordinates.
        /// </summary>
        float _localOffsetX;
        float _localOffsetY;

        /// <summary>
        /// The module's only occupied set. It is returned as both LocalCells and OccupiedCells and
        /// is replaced by reference in Init and Reset.
        /// </summary>
        private CellSet _dummyCellSet = new CellSet(0,0,0,0);

        public SimpleSpatialModule(GameEntity owner):base()
        {
            // Owner is assigned first because notifications find their listener modules through
            // it.
            Owner = owner;
            Cell = GalsaNia.Core.Game.Cell.Empty;
            System.Threading.Interlocked.Increment(ref InstanceCount);
            Rotation = 0;
            Scale = 1;
        }

        ~SimpleSpatialModule()
        {
            System.Threading.Interlocked.Decrement(ref InstanceCount);
        }

        public float Rotation { get; set; }

        public float Scale { get; set; }

        public Cell CenterCell
        {
            get { return Cell; }
        }

        public float Y
        {
            get { return Cell.Y + _localOffsetY; }
        }

        public float X
        {
            get { return Cell.X + _localOffsetX; }
        }

        /// <summary>
        /// Make no message publising, do not check collision,
        /// do not move PickArea
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SilentMoveTo(float x, float y)
        {

        }
        /// <summary>
        /// Makes global cell probalby occupied by this entity the cell in the parameter
        /// </summary>
        public void MoveTo(Cell cell)
        {
            // Only a different cell notifies. The offset is kept, so X and Y shift by exactly the
            // cell difference.
            if (cell != Cell)
            {
                Cell old = Cell;
                Cell = cell;
                OnMoved(old, Cell, _dummyCellSet); 
            }
        }

        public void MoveTo(float x, float y)
        {
            // Passes the current set to Reset, so the set comparison finds nothing and only a cell
            // change can be reported, never a deform.
            Reset(x, y, _dummyCellSet);
        }

        /// <summary>
        /// Modifies cell probably occupied by
        /// this entity and updates
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Move(float dx, float dy)
        {
            // Example: at cell (3,4) with offset 0.8, Move(0.5, 0) gives a global x of 4.3, so the
            // cell becomes (4,4), the offset becomes 0.3, and listeners hear of the move.
            Cell oldCell = Cell;
            _localOffsetX += dx;
            _localOffsetY += dy;

            if (AdjustCellAndLocalOffset())
                OnMoved(oldCell, Cell, _dummyCellSet);

        }

        /// <summary>
        /// Floors the global position on each axis and rebases the offset only on an axis whose
        /// floor differs from the current cell. The cell is replaced once if either axis changed.
        /// Returns whether it changed.
        /// </summary>
        bool AdjustCellAndLocalOffset()
        {
            bool adjusted = false;

            float globalX = Cell.X + _localOffsetX;
            float globalY = Cell.Y + _localOffsetY;

            int x = (int)Math.Floor(globalX);
            int y = (int)Math.Floor(globalY);
            if (x != Cell.X)
            {
                adjusted = true;
                _localOffsetX = globalX - x;
            }
            if (y != Cell.Y)
            {
                adjusted = true;
                _localOffsetY = (globalY - y);
            }

            if (adjusted)
            {
                Cell = Cell.GetCell(x, y);
            }
            return adjusted;
        }

        public void Init(float x, float y, CellSet localOccupiedCells)
        {
            Cell oldCell = Cell;
            // Floor rather than truncation keeps the offset non-negative: x = -0.25 gives ix = -1
            // and offset 0.75.
            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            Cell = GalsaNia.Core.Game.Cell.GetCell(ix, iy);
            _localOffsetX = x - ix;
            _localOffsetY = y - iy;

            CellSet oldCells = _dummyCellSet;
            _dummyCellSet = localOccupiedCells;

            // OnMoved returns early on the same cell; a new shape is told as a deform, so Init at
            // the current cell with other cells still moves StateRevision on.
            OnMoved(oldCell, Cell, oldCells);
            if (oldCells.Count != localOccupiedCells.Count || oldCells.Except(localOccupiedCells).Any())
                OnDeformed(oldCells);
        }

        public void Reset(float x, float y, CellSet localOccupiedCells)
        {
            Cell oldCell = Cell;

            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            Cell = GalsaNia.Core.Game.Cell.GetCell(ix, iy);
            // Compared before the offset is written, so a new fraction inside the same cell raises
            // no notification.
            bool cellChanged = Cell != oldCell;

            {
                _localOffsetX = x - ix;
                _localOffsetY = y - iy;
            }

            CellSet oldCells = _dummyCellSet;
            _dummyCellSet = localOccupiedCells;

            // As in SpatialModule.Reset, a new shape is told as a deform before the move; equal
            // cells in another set count as unchanged.
            if (oldCells.Count != localOccupiedCells.Count || oldCells.Except(localOccupiedCells).Any())
                OnDeformed(oldCells);
            // The move carries the same previous set that the deform received.
            if (cellChanged)
                OnMoved(oldCell, Cell, oldCells);
        }

        /// <summary>
        /// Bumps the revision even when there are no listeners, then hands each listener the cells
        /// occupied before the change.
        /// </summary>
        void OnDeformed(IEnumerable<Cell> oldOccupiedCells)
        {

            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnDeformed(oldOccupiedCells);
        }

        /// <summary>
        /// Returns without bumping the revision when the cell is unchanged, so callers can invoke
        /// it without checking first.
        /// </summary>
        void OnMoved(Cell old, Cell @new, IEnumerable<Cell> oldOccupiedCells)
        {
            if (old == @new)
                return;

            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnSpatialMoved(old, @new, oldOccupiedCells);
        }

        void OnRotated(IEnumerable<Cell> oldOccupiedCells)
        {
            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnSpatialRotated(oldOccupiedCells, 90);
        }

        public void RotateAround(float centerX, float centerY, float rotation)
        {
        }

        public CellSet LocalCells
        {
            get { return _dummyCellSet; }
        }

        public void AddGlobalOccupiedCells(CellSet cells)
        {
            // nothing to do
        }
        public void RemoveGlobalOccupiedCells(CellSet cells)
        {
            // nothing to do
        }

        /// <summary>
        /// Checks the stored set directly without adding Cell, so the answer is in whatever
        /// coordinates were passed to Init or Reset.
        /// </summary>
        public bool Occupies(Cell cell)
        {
            return _dummyCellSet.Contains(cell);
        }

        public CellSet OccupiedCells
        {
            get { return _dummyCellSet; }
        }

        GameEntity _owner;
        public GameEntity Owner
        {
            get { return _owner; }
            set { _owner = value; }            
        }

        /// <summary>
        /// The projection is deferred and runs when enumerated, using the Cell value at that
        /// moment.
        /// </summary>
        public IEnumerable<Cell> ToGlobal(IEnumerable<Cell> cells)
        {
            return cells.Select<Cell, Cell>(ToGlobal);
        }


        /// <summary>
        /// Adds the module's cell as an offset: local (1,2) at cell (10,5) gives (11,7).
        /// </summary>
        public Cell ToGlobal(Cell cell)
        {
            return Cell.GetCell(Cell.X + cell.X, Cell.Y + cell.Y);
        }

        public IEnumerable<Cell> ToLocal(IEnumerable<Cell> cells)
        {
            return cells.Select<Cell, Cell>(ToLocal);
        }
        /// <summary>
        /// Inverse of ToGlobal: (11,7) at cell (10,5) gives (1,2).
        /// </summary>
        public Cell ToLocal(Cell cell)
        {
            return Cell.GetCell(cell.X - Cell.X, cell.Y - Cell.Y);
        }
    }
}
