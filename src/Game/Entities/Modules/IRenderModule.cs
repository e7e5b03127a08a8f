/*
 * A module that draws its entity; managers group entities by its Layer.
 */
namespace GalsaNia.Core.Game.Entities.Modules
{
    public interface IRenderModule : IGameEntityModule
    {
        string Layer { get; }
    }
}
