/*
 * Places a multi-cell entity on the grid. It keeps an anchor cell with a fractional offset, a
 * shape in local cells, and the global cells that shape occupies once rotated by Rotation and
 * placed at the anchor. Each change copies the previous global cells into a reused list, rebuilds
 * or edits the global set, bumps StateRevision, and passes the copy to each ISpatialStateListener
 * module of the owner. Setting Rotation re-snaps the shape to the new angle, while RotateAround
 * turns the occupied cells about any point. AddGlobalOccupiedCells and RemoveGlobalOccupiedCells
 * map grid cells back into the local shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.Core.Game.Entities.Modules
{
    public class SpatialModule : ISpatialModule, IGameEntityModule
    {
        static public int InstanceCount = 0;

        public Cell Cell { get; private set; }

        public int StateRevision { get; private set; }

        float _localOffsetX;
        float _localOffsetY;

        /// <summary>
        /// The shape in local coordinates. Init and Reset replace it by reference, and
        /// AddGlobalOccupiedCells and RemoveGlobalOccupiedCells edit it in place.
        /// </summary>
        CellSet _localOccupiedCells = new CellSet(0, 0, 0, 0);

        /// <summary>
        /// Occupied cells in grid coordinates. The rebuild steps pass this instance as their
        /// destination instead of replacing it, so the object returned by OccupiedCells changes
        /// along with the module.
        /// </summary>
        CellSet _globalOccupiedCells = new CellSet(0, 0, 0, 0);

        /// <summary>
        /// Angle in degrees. The setter reduces it with % 360, which keeps the sign, so -90 stays
        /// -90 and 450 becomes 90.
        /// </summary>
        float _cellRotation = 0;

        public float Rotation
        {
            get { return _cellRotation; }
            set
            {
                float oldRotation = _cellRotation;
                    _cellRotation = value%360;
                // Only a real change of the reduced angle re-snaps, and it passes the signed
                // difference: setting 360 when the angle is 270 stores 0 and reports -270.
                if (oldRotation != _cellRotation)
                    RotateSnap(_cellRotation - oldRotation);
            }
        }

        public float Scale { get; set; }

        /// <summary>
        /// A reused copy of the global cells from before a change. It is cleared and refilled on
        /// every change, so a listener that keeps this enumerable sees later copies.
        /// </summary>
        List<Cell> _rememberedCells = new List<Cell>();

        public SpatialModule(GameEntity owner)
            : base()
        {
            // Owner is set first because notifications go through it. Setting Rotation to 0 equals
            // the initial angle, so the setter does not snap here.
            Owner = owner;
            Cell = GalsaNia.Core.Game.Cell.Empty;
            Rotation = 0;
            Scale = 1;
            System.Threading.Interlocked.Increment(ref InstanceCount);
        }

        ~SpatialModule()
        {
            System.Threading.Interlocked.Decrement(ref InstanceCount);
        }

        public Cell CenterCell
        {
            get
            {
                // Adds half the width and height of the global cells' bounds to the anchor cell.
                return GalsaNia.Core.Game.Cell.GetCell(Cell.X + _globalOccupiedCells.Bounds.Width / 2, Cell.Y + _globalOccupiedCells.Bounds.Height / 2);
            }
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
            // Sets only the cell and offset. Global cells, revision and listeners are left alone,
            // so OccupiedCells can disagree with Cell until the next rebuild.
            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            Cell = GalsaNia.Core.Game.Cell.GetCell(ix, iy);

            _localOffsetX = x - ix;
            _localOffsetY = y - iy;
        }
        /// <summary>
        /// Makes global cell probalby occupied by this entity the cell in the parameter
        /// </summary>
        public void MoveTo(Cell cell)
        {

            // Targets the cell's corner: after the move the offset is zero on both axes.
            MoveTo(cell.X, cell.Y);

        }

        public void MoveTo(float x, float y)
        {
            // Converted to a delta so the move shares Move's cell adjustment and notification.
            Move(x - X, y - Y);
        }

        /// <summary>
        /// Modifies cell probably occupied by
        /// this entity and updates
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Move(float dx, float dy)
        {
            Cell oldCell = Cell;
            _localOffsetX += dx;
            _localOffsetY += dy;

            // Only a cell change rebuilds and notifies. Movement within the current cell just
            // updates the offset.
            if (AdjustCellAndLocalOffset())
            {
                // The copy is taken before the rebuild because RenewGlobalOccupiedCells writes
                // into the same set.
                RememberCellSet(_globalOccupiedCells);

                RenewGlobalOccupiedCells();

                OnMoved(oldCell, Cell, _rememberedCells);
            }
        }

        /// <summary>
        /// Floors the global position per axis and rebases the offset only on an axis whose cell
        /// changed. Returns whether the anchor moved, replacing it once if so.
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
                _localOffsetX = (globalX - x);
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

            // determine new values
            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            Cell = GalsaNia.Core.Game.Cell.GetCell(ix, iy);
            _localOffsetX = x - ix;
            _localOffsetY = y - iy;

            // Init always bumps the revision exactly once and sends each listener a move and then
            // a deform, even when neither the cell nor the shape changed, because it does not go
            // through OnMoved's equality check.
            RememberCellSet(_globalOccupiedCells);

            _localOccupiedCells = localOccupiedCells;

            // Built as Reset and Move build it, so a rotated module keeps its rotated shape.
            RenewGlobalOccupiedCells();

            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
            {
                l.OnSpatialMoved(oldCell, Cell, _rememberedCells);
                l.OnDeformed(_rememberedCells);
            }
        }



        /// <summary>
        /// Copies the cells into the shared list instead of keeping a reference, so the copy
        /// survives later in-place rewrites of the global set.
        /// </summary>
        void RememberCellSet(CellSet cells)
        {
            _rememberedCells.Clear();
            foreach (Cell cell in cells)
            {
                _rememberedCells.Add(cell);
            }
        }

        public void Reset(float x, float y, CellSet localOccupiedCells)
        {
            Cell oldCell = Cell;

            int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
            Cell = GalsaNia.Core.Game.Cell.GetCell(ix, iy);
            // Compared before the offset is written, so a change of fraction alone raises nothing.
            bool cellChanged = Cell != oldCell;

            {
                _localOffsetX = x - ix;
                _localOffsetY = y - iy;
            }

            RememberCellSet(_globalOccupiedCells);

            // The same instance counts as unchanged. Otherwise the sets are compared by content in
            // both directions, so a different instance holding equal cells keeps the old set
            // object.
            bool occupiedCellsChanged = _localOccupiedCells != localOccupiedCells && 
                (localOccupiedCells.Count != _localOccupiedCells.Count ||
                localOccupiedCells.Except(_localOccupiedCells).Any() ||
                _localOccupiedCells.Except(localOccupiedCells).Any());

            if (occupiedCellsChanged)
                _localOccupiedCells = localOccupiedCells;

            // Rebuilt only when the anchor or the shape changed, so a Reset that changes only the
            // offset leaves the global cells and revision alone.
            if (occupiedCellsChanged || cellChanged) RenewGlobalOccupiedCells();

            // The deform is reported before the move, with the same copy. When both change, the
            // revision rises by two.
            if (occupiedCellsChanged) OnDeformed(_rememberedCells);

            if (cellChanged) OnMoved(oldCell, Cell, _rememberedCells);
        }

        void OnDeformed(IEnumerable<Cell> oldOccupiedCells)
        {

            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnDeformed(oldOccupiedCells);
        }

        void OnMoved(Cell old, Cell @new, IEnumerable<Cell> oldOccupiedCells)
        {
            if (old == @new)
                return;

            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnSpatialMoved(old, @new, oldOccupiedCells);
        }

        void OnRotated(IEnumerable<Cell> oldOccupiedCells, float rotation)
        {
            StateRevision++;
            foreach (ISpatialStateListener l in Owner.GetModules<ISpatialStateListener>())
                l.OnSpatialRotated(oldOccupiedCells, rotation);
        }

        /// <summary>
        /// Turns the existing global cells, not the local shape, about a grid point after
        /// converting degrees to radians. Their top-left cell then becomes the anchor. The offset
        /// and local shape stay as they were. The stored angle is updated without going through the
        /// Rotation setter, so no re-snap follows.
        /// </summary>
        public void RotateAround(float rotX, float rotY, float rotation)
        {
            RememberCellSet(_globalOccupiedCells);

            _globalOccupiedCells.RotateAround(rotX, rotY, rotation * Math.PI / 180d);

            _cellRotation = (_cellRotation + rotation) % 360;
            this.Cell = _globalOccupiedCells.GetTopLeftCell();

            OnRotated(_rememberedCells, rotation);
        }

        /// <summary>
        /// Rebuilds the global cells from the local shape at the absolute Rotation, not at the
        /// change, then shifts them so their top-left cell lands on the anchor. rotationChange is
        /// only forwarded to listeners.
        /// </summary>
        void RotateSnap(float rotationChange)
        {
            RememberCellSet(_globalOccupiedCells);
            _localOccupiedCells.RotatedAroundCopyTo(0, 0, Rotation * Math.PI / 180d, _globalOccupiedCells);

            var topLeft = _globalOccupiedCells.GetTopLeftCell();
            _globalOccupiedCells.Translate(this.Cell.X - topLeft.X, this.Cell.Y - topLeft.Y);

            OnRotated(_rememberedCells, rotationChange);
        }

        public CellSet LocalCells
        {
            get { return _localOccupiedCells; }
        }

        public bool Occupies(Cell cell)
        {
            return _globalOccupiedCells.Contains(cell);
        }

        public CellSet OccupiedCells
        {
            get { return _globalOccupiedCells; }
        }

        /// <summary>
        /// Adds grid cells to the footprint and maps them into the local shape. The anchor is
        /// subtracted and, when there is a rotation, the rotated shape's top-left is added before
        /// turning back by -Rotation. At rotation 0 with anchor (10,5), global (12,6) becomes local
        /// (2,1).
        /// </summary>
        public void AddGlobalOccupiedCells(CellSet cells)
        {
            // Read before the edit so that, for a rotated shape, the anchor can follow the
            // footprint's corner if the corner moves.
            var topLeftBefore = _globalOccupiedCells.GetTopLeftCell();

            RememberCellSet(_globalOccupiedCells);

            _globalOccupiedCells.Add(cells);

            int dx = -this.Cell.X, dy = -this.Cell.Y;
            if (Rotation != 0)
            {
                var rlc = _localOccupiedCells.RotatedAround(0, 0, Rotation*Math.PI/180d);
                var c = rlc.GetTopLeftCell();
                dx += c.X;
                dy += c.Y;
            }

            var translated = cells.Translated(dx, dy);
            translated.RotateAround(0, 0, -Rotation * Math.PI / 180d);
            _localOccupiedCells.Add(translated);

            var topLeftAfter = _globalOccupiedCells.GetTopLeftCell();

            // Only a rotated shape moves its anchor with the corner. An unrotated anchor stays
            // where it is.
            if (topLeftBefore != topLeftAfter && Rotation != 0)
            {
                this.Cell = Cell.Translated(topLeftAfter.X - topLeftBefore.X, topLeftAfter.Y - topLeftBefore.Y);
            }

            OnDeformed(_rememberedCells);
        }
        /// <summary>
        /// Mirrors AddGlobalOccupiedCells: the same mapping into local coordinates and the same
        /// anchor shift for rotated shapes, but the cells are removed.
        /// </summary>
        public void RemoveGlobalOccupiedCells(CellSet cells)
        {
            var topLeftBefore = _globalOccupiedCells.GetTopLeftCell();

            RememberCellSet(_globalOccupiedCells);

            _globalOccupiedCells.Remove(cells);

            int dx = -this.Cell.X, dy = -this.Cell.Y;
            if (Rotation != 0)
            {
                var rlc = _localOccupiedCells.RotatedAround(0, 0, Rotation * Math.PI / 180d);
                var c = rlc.GetTopLeftCell();
                dx += c.X;
                dy += c.Y;
            }
            var translated = cells.Translated(dx, dy);
            translated.RotateAround(0, 0, -Rotation * Math.PI / 180d);
            _localOccupiedCells.Remove(translated);

            var topLeftAfter = _globalOccupiedCells.GetTopLeftCell();

            if (topLeftBefore != topLeftAfter && Rotation != 0)
            {
                this.Cell = Cell.Translated(topLeftAfter.X - topLeftBefore.X, topLeftAfter.Y - topLeftBefore.Y);
            }

            OnDeformed(_rememberedCells);
        }

        /// <summary>
        /// With a rotation, the shape is turned about the local origin and shifted so its top-left
        /// lands on the anchor. Without one, it is offset by the anchor, so local {(0,0),(1,0)} at
        /// anchor (4,2) gives {(4,2),(5,2)}.
        /// </summary>
        private void RenewGlobalOccupiedCells()
        {
            if (Rotation != 0)
            {
                _localOccupiedCells.RotatedAroundCopyTo(0, 0, Rotation * Math.PI / 180d, _globalOccupiedCells);

                var topLeft = _globalOccupiedCells.GetTopLeftCell();
                _globalOccupiedCells.Translate(this.Cell.X - topLeft.X, this.Cell.Y - topLeft.Y);
            }
            else
                _localOccupiedCells.TranslatedCopyTo(this.Cell.X, this.Cell.Y, _globalOccupiedCells);
        }




        GameEntity _owner;
        public GameEntity Owner
        {
            get { return _owner; }
            set { _owner = value; }            
        }

        #region ISpatialModule Members

        public IEnumerable<Cell> ToGlobal(IEnumerable<Cell> cells)
        {
            return cells.Select<Cell, Cell>(ToGlobal);
        }


        public Cell ToGlobal(Cell cell)
        {
            // A plain offset by the anchor with no rotation, so for a rotated module it can differ
            // from OccupiedCells.
            return Cell.GetCell(Cell.X + cell.X, Cell.Y + cell.Y);
        }

        public IEnumerable<Cell> ToLocal(IEnumerable<Cell> cells)
        {
            return cells.Select<Cell, Cell>(ToLocal);
        }
        public Cell ToLocal(Cell cell)
        {
            // Inverse of ToGlobal: subtracts the anchor coordinates.
            return Cell.GetCell(cell.X - Cell.X, cell.Y - Cell.Y);
        }
        #endregion
}
}
