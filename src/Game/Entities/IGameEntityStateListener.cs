namespace GalsaNia.Core.Game.Entities
{
    /// <summary>
    /// A module told when its entity's state is set.
    /// </summary>
    public interface IGameEntityStateListener
    {
        void OnEntityStateChanged(GameEntityState oldState, GameEntityState newState);
    }
}
