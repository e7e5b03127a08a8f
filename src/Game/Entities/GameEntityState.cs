/*
 * States an entity can take; Undefined is the only one.
 */
namespace GalsaNia.Core.Game.Entities
{
    public enum GameEntityState
    {
        Undefined
    }
}
