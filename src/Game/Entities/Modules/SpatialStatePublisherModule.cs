/*
 * Turns each spatial callback on its owner into a message on the injected bus, naming itself as
 * sender and the owner as subject. It holds no spatial state. Each message carries whatever Owner
 * holds at that moment. A static counter, raised in the constructor and lowered in the finalizer,
 * tracks live instances.
 */
using System.Collections.Generic;

namespace GalsaNia.Core.Game.Entities.Modules
{
    /// <summary>
    /// Listens to spatial changes of the entity and publishes messages for them
    /// </summary>
    public class SpatialStatePublisherModule : IGameEntityModule, ISpatialStateListener
    {
        static public int InstanceCount = 0;

        /// <summary>
        /// Set once at construction. Every publish goes through it.
        /// </summary>
        readonly Messages.IMessageBus _messageBus;
        GameEntity _owner;

        #region creation & DI

        public SpatialStatePublisherModule(Messages.IMessageBus messageBus)
        {
            _messageBus = messageBus;
            System.Threading.Interlocked.Increment(ref InstanceCount);
        }

        ~SpatialStatePublisherModule()
        {
            System.Threading.Interlocked.Decrement(ref InstanceCount);
        }

        #endregion

        #region IEntityModule Members

        public GameEntity Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region ISpatialStateListener Members

        public void OnSpatialMoved(Cell old, Cell @new, IEnumerable<Cell> oldOccupiedCells)
        {
            _messageBus.Publish(new Messages.EntityMovedMessage(this, _owner, old, @new, oldOccupiedCells));
        }

        public void OnSpatialRotated(IEnumerable<Cell> oldOccupiedCells, float rotation)
        {
            // The rotation angle is not forwarded. The message carries only the cells occupied
            // before the turn.
            _messageBus.Publish(new Messages.EntityRotatedMessage(this,_owner, oldOccupiedCells));
        }

        public void OnDeformed(IEnumerable<Cell> oldOccupiedCells)
        {
            _messageBus.Publish(new Messages.EntityDeformedMessage(this, _owner, oldOccupiedCells));
        }

        #endregion
    }
}
