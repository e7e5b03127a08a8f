/*
 * Derives border geometry for its owner entity from the owner's spatial occupied cells: a tile
 * chunk, the chunk's rim, inner and spot cell sets, and the inner cell nearest the inner cells'
 * barycenter. The results are cached and rebuilt lazily. Every accessor compares the spatial
 * module's StateRevision with the revision recorded at the last rebuild. A static counter, raised
 * in the constructor and lowered in the finalizer, tracks live instances.
 */
namespace GalsaNia.Core.Game.Entities.Modules
{
    public class BorderModule : IGameEntityModule
    {
        static public int InstanceCount = 0;

        #region IGameEntityModule Members

        public GameEntity Owner { get; set; }

        #endregion

        /// <summary>
        /// Starts at -1. The shown spatial modules start their revision at 0 and only increment it,
        /// so the first access always builds the chunk.
        /// </summary>
        int _spatialRevision = -1;

        void ValidateChunk()
        {
            if (_spatialRevision != Owner.Spatial.StateRevision)
                RecreateChunk();
        }

        TileChunk _chunk;
        CellSet _rimCells;
        CellSet _innerCells;
        Cell _localCenterCell;
        CellSet _spotCells;

        public BorderModule()
        {
            System.Threading.Interlocked.Increment(ref InstanceCount);
        }

        ~BorderModule()
        {
            System.Threading.Interlocked.Decrement(ref InstanceCount);
        }

        public TileChunk GetChunk()
        {
            ValidateChunk();
            return _chunk.clone();
        }

        void RecreateChunk()
        {
            _chunk = TileChunk.buildFromSet(Owner.Spatial.OccupiedCells);
            _rimCells = _chunk.getRimCells();
            _innerCells = _chunk.getInnerCells();
            _spotCells = _chunk.getSpotCells(false);

            float baryX, baryY;
            _innerCells.CalcBarycenter(out baryX, out baryY);
            _localCenterCell = _innerCells.GetClosest(baryX, baryY);

            // The revision is recorded last, so an exception during the rebuild leaves the cache
            // marked stale and the next access tries again.
            _spatialRevision = Owner.Spatial.StateRevision;
        }

        public CellSet InnerCells
        {
            get
            {
                ValidateChunk();
                return _innerCells;
            }
        }
        public CellSet SpotCells
        {
            get
            {                
                ValidateChunk();
                return _spotCells;
            }
        }
        public CellSet RimCells
        {
            get
            {
                ValidateChunk();
                return _rimCells;
            }
        }
    }
}
