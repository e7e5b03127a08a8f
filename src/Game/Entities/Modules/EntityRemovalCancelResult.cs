/*
 * An abstract answer to whether an entity may be removed, with a reason for display. The shared
 * Empty instance always allows removal and carries a null reason.
 */
namespace GalsaNia.Core.Game.Entities.Modules
{
    public abstract class EntityRemovalCancelResult
    {
        public static readonly EntityRemovalCancelResult Empty = new EmptyResult();

        class EmptyResult : EntityRemovalCancelResult
        {

            public override bool CanEntityBeRemoved
            {
                get { return true; }
            }

            public override string ReasonDisplay
            {
                get { return null; }
            }
        }


        abstract public bool CanEntityBeRemoved
        {
            get;
        }

        abstract public string ReasonDisplay
        {
            get;
        }
    }
}
