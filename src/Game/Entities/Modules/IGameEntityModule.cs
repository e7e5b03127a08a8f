/*
 * A part of an entity, holding a reference back to its owner.
 */
namespace GalsaNia.Core.Game.Entities.Modules
{
    public interface IGameEntityModule
    {
        GameEntity Owner { get; set; }
    }
}
