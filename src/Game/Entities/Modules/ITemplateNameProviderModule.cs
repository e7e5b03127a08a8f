namespace GalsaNia.Core.Game.Entities.Modules
{
    /// <summary>
    /// Handed in by the game: tells the type of the entity it belongs to.
    /// </summary>
    public interface ITemplateNameProviderModule : IGameEntityModule
    {
        GameEntityType GameEntityType { get; }
    }
}
