/*
 * Indexes a set of game entities four ways and keeps the indexes in step: an insertion-ordered
 * list, buckets keyed by type string, a grid keyed by X then Y holding the entities occupying each
 * cell, and buckets keyed by renderer layer. Each entity's occupied cells are also recorded when
 * it is registered. Move, rotate and deform messages for a contained entity re-index it: it is
 * removed using its recorded cells and added back with its current cells, without changing its
 * place in the list. Lookups return the internal sets directly, or an empty sequence when nothing
 * matches.
 */
namespace GalsaNia.Core.Game.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalsaNia.Core.Game.Entities.Modules;
    using GalsaNia.Core.Messages;

    internal class EntityCollection : ICollection<GameEntity>, IDisposable
    {
        /// <summary>
        /// Outer key is X and inner key is Y. Cell sets emptied by unregistration are left in
        /// place, so a cell can map to an empty set.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, HashSet<GameEntity>>> _entitiesByYbyX;

        /// <summary>
        /// Holds the cells recorded when each entity was registered. Unregistration clears the grid
        /// from this record rather than from the entity's current cells, so it finds the entries
        /// that registration actually made. Its keys also define membership for Contains.
        /// </summary>
        private readonly Dictionary<GameEntity, IList<Cell>> _positionsByEntity;

        /// <summary>
        /// Keyed by the string from GetTemplateName, so entities without a name-provider module
        /// share the "unknown" bucket.
        /// </summary>
        private readonly Dictionary<string, OrderedSet<GameEntity>> _entitiesByType;

        private readonly Dictionary<string, HashSet<GameEntity>> _entitiesByLayer;

        /// <summary>
        /// Gives the order for enumeration, Count and CopyTo. Re-registration leaves it alone, so
        /// moving an entity keeps its position.
        /// </summary>
        private readonly List<GameEntity> _entities;

        private readonly MessageSubscriptionToken[] _subscriptionTokens;

        [NonSerialized]
        private bool _disposed;

        public EntityCollection(IMessageBus messageBus)
        {
            this._positionsByEntity = new Dictionary<GameEntity, IList<Cell>>();
            this._entitiesByYbyX = new Dictionary<int, Dictionary<int, HashSet<GameEntity>>>();
            this._entitiesByType = new Dictionary<string, OrderedSet<GameEntity>>();
            this._entitiesByLayer = new Dictionary<string, HashSet<GameEntity>>();
            this._entities = new List<GameEntity>();

            // Each handler re-indexes an entity after its cells may have changed.
            this._subscriptionTokens = new[]
                                           {
                                               messageBus.Subscribe<EntityRotatedMessage>(this.OnEntityRotated),
                                               messageBus.Subscribe<EntityMovedMessage>(this.OnEntityMoved),
                                               messageBus.Subscribe<EntityDeformedMessage>(this.OnEntityDeformed),
                                           };
        }

        public IEnumerator<GameEntity> GetEnumerator()
        {
            return this._entities.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(GameEntity item)
        {
            // Adding an entity that is already contained does not append it to the list again, and
            // its recorded cells stay unchanged.
            this.RegisterEntity(item);
        }

        public void Clear()
        {
            // Copies the entities first because UnregisterEntity removes from the list, and
            // changing a List while enumerating it throws InvalidOperationException.
            foreach (var entity in this.ToArray())
            {
                this.UnregisterEntity(entity);
            }
        }

        public bool Contains(GameEntity item)
        {
            return this._positionsByEntity.ContainsKey(item);
        }

        public void CopyTo(GameEntity[] array, int arrayIndex)
        {
            this._entities.CopyTo(array, arrayIndex);
        }

        public bool Remove(GameEntity item)
        {
            if (!this.Contains(item))
            {
                return false;
            }

            this.UnregisterEntity(item);
            return true;
        }

        public int Count
        {
            get
            {
                return this._entities.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// updateList is false only for re-registration, so the entity keeps its list position.
        /// </summary>
        private void RegisterEntity(GameEntity item, bool updateList = true)
        {
            var entityName = GetTemplateName(item);

            OrderedSet<GameEntity> typeEntities;
            if (!this._entitiesByType.TryGetValue(entityName, out typeEntities))
            {
                typeEntities = new OrderedSet<GameEntity>();
                this._entitiesByType.Add(entityName, typeEntities);
            }

            typeEntities.Add(item);

            foreach (var occupiedCell in item.Spatial.OccupiedCells)
            {
                var xKey = occupiedCell.X;
                var yKey = occupiedCell.Y;

                Dictionary<int, HashSet<GameEntity>> yEntities;
                if (!this._entitiesByYbyX.TryGetValue(xKey, out yEntities))
                {
                    yEntities = new Dictionary<int, HashSet<GameEntity>>();
                    this._entitiesByYbyX.Add(xKey, yEntities);
                }

                HashSet<GameEntity> tileEntities;
                if (!yEntities.TryGetValue(yKey, out tileEntities))
                {
                    tileEntities = new HashSet<GameEntity>();
                    yEntities.Add(yKey, tileEntities);
                }

                tileEntities.Add(item);
            }

            // Unregistration removes the entity's record, so on re-registration this records the
            // new cells.
            if (!this._positionsByEntity.ContainsKey(item))
            {
                this._positionsByEntity.Add(item, item.Spatial.OccupiedCells.ToArray());
                if (updateList)
                {
                    this._entities.Add(item);
                }
            }

            HashSet<GameEntity> layerEntities;
            if (!this._entitiesByLayer.TryGetValue(item.Renderer.Layer, out layerEntities))
            {
                layerEntities = new HashSet<GameEntity>();
                this._entitiesByLayer.Add(item.Renderer.Layer, layerEntities);
            }

            layerEntities.Add(item);
        }

        /// <summary>
        /// The entity's type name and layer must already be keys in their indexes, otherwise the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void UnregisterEntity(GameEntity item, bool updateList = true)
        {
            this._entitiesByType[GetTemplateName(item)].Remove(item);

            if (this._positionsByEntity.ContainsKey(item))
            {
                foreach (var cell in this._positionsByEntity[item])
                {
                    this._entitiesByYbyX[cell.X][cell.Y].Remove(item);
                }

                this._positionsByEntity.Remove(item);
                if (updateList)
                {
                    this._entities.Remove(item);
                }
            }

            this._entitiesByLayer[item.Renderer.Layer].Remove(item);
        }

        /// <summary>
        /// Example: an entity recorded at (2,3) moves to (4,3). Unregistering removes it from
        /// [2][3] and drops the record. Registering adds it to [4][3] and records (4,3). The list
        /// is left unchanged.
        /// </summary>
        private void ReRegisterEntity(GameEntity entity)
        {
            this.UnregisterEntity(entity, false);
            this.RegisterEntity(entity, false);
        }

        public IEnumerable<GameEntity> GetEntitiesOfTypeName(GameEntityType type)
        {
            if (!this._entitiesByType.ContainsKey(type.TypeString))
            {
                return Enumerable.Empty<GameEntity>();
            }

            // The caller gets the live set, so later registrations and removals show through it.
            IEnumerable<GameEntity> entities = this._entitiesByType[type.TypeString];
            return entities;
        }

        /// <summary>
        /// Does a linear search over every type bucket. The string key is turned into a
        /// GameEntityType by that type's explicit conversion. Returns null when no bucket holds the
        /// entity.
        /// </summary>
        public GameEntityType GetTypeOfEntity(GameEntity entity)
        {
            foreach (var types in this._entitiesByType)
            {
                if (types.Value.Contains(entity))
                {
                    return (GameEntityType)types.Key;
                }
            }

            return null;

        }

        private void OnEntityMoved(EntityMovedMessage obj)
        {
            // Messages about entities outside this collection are ignored.
            if (this.Contains(obj.Entity))
            {
                this.ReRegisterEntity(obj.Entity);
            }
        }

        private void OnEntityRotated(EntityRotatedMessage obj)
        {
            if (this.Contains(obj.Entity))
            {
                this.ReRegisterEntity(obj.Entity);
            }
        }

        private void OnEntityDeformed(EntityDeformedMessage obj)
        {
            if (this.Contains(obj.Entity))
            {
                this.ReRegisterEntity(obj.Entity);
            }
        }

        private static string GetTemplateName(GameEntity item)
        {
            ITemplateNameProviderModule nameProvider;
            // This fallback groups every entity that lacks the name-provider module.
            var entityName = "unknown";
            if (item.HasModule(out nameProvider))
            {
                entityName = nameProvider.GameEntityType.TypeString;
            }

            return entityName;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag turns repeat calls into no-ops. When called from the finalizer,
        /// explicitCall is false and other managed objects are not touched.
        /// </summary>
        protected virtual void Dispose(bool explicitCall)
        {
            if (this._disposed)
            {
                return;
            }

            if (explicitCall)
            {
                foreach (var subscriptionToken in this._subscriptionTokens)
                {
                    subscriptionToken.Dispose();
                }

                // Disposes each entity but leaves it in every index.
                foreach (var entity in this)
                {
                    entity.Dispose();
                }
            }

            this._disposed = true;
        }

        ~EntityCollection()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Returns the live set for the cell. A cell that was never occupied gives an empty
        /// sequence, and so does a cell whose set has since been emptied.
        /// </summary>
        public IEnumerable<GameEntity> GetEntitiesOccupying(int x, int y)
        {
            Dictionary<int, HashSet<GameEntity>> yEntities;
            if (this._entitiesByYbyX.TryGetValue(x, out yEntities))
            {
                HashSet<GameEntity> entities;
                if (yEntities.TryGetValue(y, out entities))
                {
                    return entities;
                }
            }

            return Enumerable.Empty<GameEntity>();
        }

        public IEnumerable<GameEntity> GetEntitiesOfRendererLayer(string layer)
        {
            // An unknown layer gives an empty sequence instead of throwing.
            if (!this._entitiesByLayer.ContainsKey(layer))
            {
                return Enumerable.Empty<GameEntity>();
            }

            return this._entitiesByLayer[layer];
        }
    }
}
