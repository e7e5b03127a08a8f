/*
 * Test helpers that build game entities the way a game joins them, each with a renderer layer, a
 * spatial module and a bus publisher, plus an optional type through a template-name module. They
 * also turn cells into coordinate tuples that tests can compare. Spatial Init is called last,
 * after all modules are attached.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Game.Entities.Modules;
using GalsaNia.Core.Messages;

namespace GalsaNia.Core.Tests
{
    /// <summary>
    /// The entity types a game would register.
    /// </summary>
    public class TestType : GameEntityType
    {
        public static readonly TestType House = new TestType("house");
        public static readonly TestType Tree = new TestType("tree");

        public TestType(string type) : base(type)
        {
        }
    }

    public class TypeModule : ITemplateNameProviderModule
    {
        public GameEntity Owner { get; set; }
        public GameEntityType GameEntityType { get; set; }
    }

    /// <summary>
    /// Builds entities as a game joins them: a renderer layer, a spatial module and a publisher on
    /// the bus.
    /// </summary>
    public static class World
    {
        public static GameEntity Entity(IMessageBus bus, string layer, int x, int y, CellSet shape, GameEntityType type = null)
        {
            var entity = new GameEntity();
            entity.Renderer = new SpriteRenderModule { Layer = layer };
            entity.Spatial = new SpatialModule(entity);
            entity.AddModule(new SpatialStatePublisherModule(bus));
            // When type is null, no TypeModule is added at all.
            if (type != null)
                entity.AddModule(new TypeModule { GameEntityType = type });
            entity.Spatial.Init(x, y, shape);
            return entity;
        }

        public static GameEntity Agent(IMessageBus bus, float x, float y)
        {
            var entity = new GameEntity();
            entity.Renderer = new SpriteRenderModule { Layer = SilentEntityManager.LAYER_AGENT };
            entity.Spatial = new SimpleSpatialModule(entity);
            entity.AddModule(new SpatialStatePublisherModule(bus));
            // Every agent gets the same CellSet(0, 0, 1, 1) shape, whatever its position.
            entity.Spatial.Init(x, y, new CellSet(0, 0, 1, 1));
            return entity;
        }

        public static (int, int)[] Sorted(IEnumerable<Cell> cells)
        {
            // Tuples sort by X, then by Y, and duplicates are kept. For example, (2,1), (1,5),
            // (1,3) becomes [(1,3), (1,5), (2,1)].
            return cells.Select(c => (c.X, c.Y)).OrderBy(t => t).ToArray();
        }

        public static Cell C(int x, int y)
        {
            // Shorthand so tests can write C(x, y) for Cell.GetCell.
            return Cell.GetCell(x, y);
        }
    }
}
