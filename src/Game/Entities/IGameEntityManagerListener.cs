namespace GalsaNia.Core.Game.Entities
{
    /// <summary>
    /// A module told when its entity gets another manager.
    /// </summary>
    public interface IGameEntityManagerListener
    {
        void OnNewEntityManager(IEntityManager oldManager);
    }
}
