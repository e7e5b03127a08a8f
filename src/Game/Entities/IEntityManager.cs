/*
 * Declares a world's entity store. Entities come and go singly or in batches. They are listed
 * whole, by renderer layer or by GameEntityType, or found on one Cell, where a ground entity is
 * looked up apart from the rest. Static entities have their own add, remove and list calls.
 */
using System.Collections.Generic;

namespace GalsaNia.Core.Game.Entities
{
    /// <summary>
    /// Keeps the entities of a world and finds them by cell, layer and type.
    /// </summary>
    public interface IEntityManager
    {
        void AddEntity(GameEntity entity);

        void RemoveEntity(GameEntity entity);

        void AddEntities(IEnumerable<GameEntity> entities, string layer);

        void RemoveEntities(IEnumerable<GameEntity> entities);

        IEnumerable<GameEntity> GetEntities();

        IEnumerable<GameEntity> GetEntitiesOfRendererLayer(string layer);

        IEnumerable<GameEntity> GetEntitiesOfType(GameEntityType type);

        IEnumerable<GameEntity> GetEntitiesOfTypes(params GameEntityType[] types);

        GameEntityType GetGameEntityType(GameEntity entity);

        GameEntity GetGroundEntity(Cell cell);

        IEnumerable<GameEntity> GetEntitiesAt(Cell cell);

        /// <summary>
        /// ignoreAgents defaults to false, so agents on the cell are included.
        /// </summary>
        IEnumerable<GameEntity> GetNonGroundEntitiesAt(Cell cell, bool ignoreAgents = false);

        IEnumerable<GameEntity> GetLayerEntitiesAt(Cell cell, string layerName);

        IEnumerable<GameEntity> GetNonGroundEntitiesAtOfTypes(Cell cell, params GameEntityType[] types);

        void AddStaticEntity(GameEntity entity);

        void RemoveStaticEntity(GameEntity entity);

        IEnumerable<GameEntity> GetStaticEntities();
    }
}
