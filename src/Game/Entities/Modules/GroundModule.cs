/*
 * An entity module that holds two ground material names for its owner and has no behaviour of its
 * own. A static counter, raised in the constructor and lowered in the finalizer, tracks live
 * instances.
 */
namespace GalsaNia.Core.Game.Entities.Modules
{
    public class GroundModule :
        IGameEntityModule
    {
        static public int InstanceCount = 0;

        #region IGameEntityModule Members

        public GameEntity Owner { get; set; }

        #endregion

        public string MaterialName { get; set; }
        public string TransitionMaterialName { get; set; }

        public GroundModule()
        {
            System.Threading.Interlocked.Increment(ref InstanceCount);
        }

        ~GroundModule()
        {
            System.Threading.Interlocked.Decrement(ref InstanceCount);
        }
    }
}
