/*
 * Keeps game entities in an EntityCollection built on a message bus and answers lookups by cell,
 * renderer layer and entity type. Static entities are held in a separate plain list that the
 * collection queries do not cover. Adding an entity points its EntityManager at this manager, and
 * removing one clears that link and disposes the entity. Cell queries start from the collection's
 * occupancy lookup, then filter by layer, own cell or template type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Messages;
using GalsaNia.Core.Game.Entities.Modules;

namespace GalsaNia.Core.Game.Entities
{
  public class SilentEntityManager : IEntityManager, IDisposable
  {
    public const string LAYER_GAME_OBJECT = "GameObject";
    public const string LAYER_GROUND = "Ground";
    public const string LAYER_AGENT = "Agent";

    private readonly EntityCollection _entities;
    private readonly List<GameEntity> _staticEntities;

    [NonSerialized]
    private bool _disposed;

    public SilentEntityManager(IMessageBus messageBus)
    {
      _entities = new EntityCollection(messageBus);
      _staticEntities = new List<GameEntity>();
    }

    public void AddEntity(GameEntity entity)
    {
      // Wraps the single entity in a one-element sequence so that single and batch adds both go
      // through the virtual AddEntities.
      AddEntities(Enumerable.Repeat(entity, 1), entity.Renderer.Layer);
    }

    public void RemoveEntity(GameEntity entity)
    {
      RemoveEntities(Enumerable.Repeat(entity, 1));
    }

    public virtual void AddEntities(IEnumerable<GameEntity> entities, string layer = LAYER_GAME_OBJECT)
    {
      foreach (var each in entities)
      {
        each.EntityManager = this;
        _entities.Add(each);
      }
    }

    public virtual void RemoveEntities(IEnumerable<GameEntity> entities)
    {
      foreach (var each in entities)
      {
        // The entity is disposed once it is removed, so a caller must not reuse it after
        // RemoveEntity or RemoveEntities.
        _entities.Remove(each);
        each.EntityManager = null;
        each.Dispose();
      }
    }

    public IEnumerable<GameEntity> GetNonGroundEntitiesAt(Cell cell, bool ignoreAgents = false)
    {
      // Ground-layer entities are excluded either way. Without ignoreAgents, agents are found by
      // scanning the whole Agent layer for an exact Spatial.Cell match rather than through the
      // occupancy lookup.
      if (ignoreAgents)
        return _entities
          .GetEntitiesOccupying(cell.X, cell.Y)
          .Where(each => each.Renderer.Layer == LAYER_GAME_OBJECT);
      return _entities
        .GetEntitiesOccupying(cell.X, cell.Y)
        .Where(each => each.Renderer.Layer == LAYER_GAME_OBJECT)
          .Concat(_entities.GetEntitiesOfRendererLayer(LAYER_AGENT).Where(each => each.Spatial.Cell == cell));
    }

    public IEnumerable<GameEntity> GetEntitiesAt(Cell cell)
    {
      return _entities.GetEntitiesOccupying(cell.X, cell.Y);
    }

    public IEnumerable<GameEntity> GetLayerEntitiesAt(Cell cell, string layerName)
    {
      return _entities
        .GetEntitiesOccupying(cell.X, cell.Y)
        .Where(each => each.Renderer.Layer == layerName);
    }

    public IEnumerable<GameEntity> GetNonGroundEntitiesAtOfTypes(Cell cell, params GameEntityType[] types)
    {
      // Entities lacking ITemplateNameProviderModule are dropped, and an empty types array matches
      // nothing. No layer filter is applied here, so the type list alone decides.
      return _entities
        .GetEntitiesOccupying(cell.X, cell.Y)
        .Where(entity => entity.HasModule<ITemplateNameProviderModule>()
          && types.Contains(entity.GetModule<ITemplateNameProviderModule>().GameEntityType));
    }

    public GameEntity GetGroundEntity(Cell cell)
    {
      // The extra Spatial.Cell check keeps only a ground entity whose own cell is this one.
      // SingleOrDefault gives null when there is none and throws when two match.
      return _entities
        .GetEntitiesOccupying(cell.X, cell.Y)
        .SingleOrDefault(each => each.Renderer.Layer == LAYER_GROUND && each.Spatial.Cell == cell);
    }

    public IEnumerable<GameEntity> GetEntitiesOfRendererLayer(string layer)
    {
      return _entities.GetEntitiesOfRendererLayer(layer);
    }

    public IEnumerable<GameEntity> GetEntities()
    {
      return _entities;
    }

    public IEnumerable<GameEntity> GetEntitiesOfType(GameEntityType type)
    {
      return _entities.GetEntitiesOfTypeName(type);
    }

    public GameEntityType GetGameEntityType(GameEntity entity)
    {
      return _entities.GetTypeOfEntity(entity);
    }

    public IEnumerable<GameEntity> GetEntitiesOfTypes(params GameEntityType[] types)
    {
      // Results follow the order of types, so a type listed twice yields its entities twice.
      var ret = new List<GameEntity>();
      foreach (var type in types)
      {
        ret.AddRange(_entities.GetEntitiesOfTypeName(type));
      }
      return ret;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool explicitCall)
    {
      // The flag makes repeated calls no-ops. The finalizer path passes false and skips the
      // collection, because other managed objects may already be finalized by then.
      if (_disposed)
        return;

      if (explicitCall)
      {
        _entities.Dispose();
      }

      _disposed = true;
    }

    ~SilentEntityManager()
    {
      Dispose(false);
    }

    public IEnumerable<GameEntity> GetStaticEntities()
    {
      // Returns the live list rather than a copy, so adding or removing a static entity while a
      // caller enumerates it throws.
      return _staticEntities;
    }

    public void AddStaticEntity(GameEntity entity)
    {
      _staticEntities.Add(entity);
    }

    public void RemoveStaticEntity(GameEntity entity)
    {
      // List.Remove drops only the first occurrence, and AddStaticEntity does not prevent
      // duplicates.
      _staticEntities.Remove(entity);
    }
  }

}
