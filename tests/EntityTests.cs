/*
 * Tests the entity layer. The EntityManager is fed by a MessageBus, finds entities by cell, layer
 * and type, and disposes those it drops. GameEntity module lookup, notifications and disposal are
 * recorded by the Listener module. GameEntityType follows a one-name-one-instance rule. Expected
 * sequences fix the order results come in, not just their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Game.Entities.Modules;
using GalsaNia.Core.Messages;
using Xunit;
using static GalsaNia.Core.Tests.World;

namespace GalsaNia.Core.Tests
{
    public class EntityTests
    {
        const string GameObject = SilentEntityManager.LAYER_GAME_OBJECT;

        [Fact]
        public void ManagerKeepsAndFindsEntities()
        {
            var bus = new MessageBus();
            var manager = new EntityManager(bus);
            var added = new List<EntitiesAddedMessage>();
            var removed = new List<EntitiesRemovedMessage>();
            bus.Subscribe<EntitiesAddedMessage>(added.Add);
            bus.Subscribe<EntitiesRemovedMessage>(removed.Add);
            // On the grid: house covers (2..3, 2..3), tree and agent (3, 3), shed (8, 8), and
            // ground (2, 2) on the ground layer.
            var house = Entity(bus, GameObject, 2, 2, new CellSet(0, 0, 2, 2), TestType.House);
            var tree = Entity(bus, GameObject, 3, 3, new CellSet(0, 0, 1, 1), TestType.Tree);
            var shed = Entity(bus, GameObject, 8, 8, new CellSet(0, 0, 1, 1), TestType.House);
            var ground = Entity(bus, SilentEntityManager.LAYER_GROUND, 2, 2, new CellSet(0, 0, 1, 1));
            var agent = Agent(bus, 3.5f, 3.5f);

            manager.AddEntity(house);
            // AddEntity publishes a message holding only house; this batch publishes a second one
            // carrying the layer.
            manager.AddEntities(new[] { tree, shed, ground, agent }, GameObject);

            Assert.Equal(new[] { house }, added[0].Entities);
            Assert.Equal(GameObject, added[1].Layer);
            Assert.Same(manager, house.EntityManager);
            Assert.Equal(new[] { house, tree, shed, ground, agent }, manager.GetEntities());
            // Results keep the order of adding: house, tree, then agent; passing true drops the
            // agent.
            Assert.Equal(new[] { house, tree, agent }, manager.GetNonGroundEntitiesAt(C(3, 3)));
            Assert.Equal(new[] { house, tree }, manager.GetNonGroundEntitiesAt(C(3, 3), true));
            Assert.Equal(new[] { tree }, manager.GetNonGroundEntitiesAtOfTypes(C(3, 3), TestType.Tree));
            Assert.Equal(new[] { house, ground }, manager.GetEntitiesAt(C(2, 2)));
            Assert.Equal(new[] { ground }, manager.GetLayerEntitiesAt(C(2, 2), SilentEntityManager.LAYER_GROUND));
            Assert.Same(ground, manager.GetGroundEntity(C(2, 2)));
            Assert.Null(manager.GetGroundEntity(C(3, 3)));
            Assert.Equal(new[] { agent }, manager.GetEntitiesOfRendererLayer(SilentEntityManager.LAYER_AGENT));
            Assert.Equal(new[] { house, shed }, manager.GetEntitiesOfType(TestType.House));
            // Grouped by the order the types are asked for: tree first, then houses.
            Assert.Equal(new[] { tree, house, shed }, manager.GetEntitiesOfTypes(TestType.Tree, TestType.House));
            Assert.Equal(TestType.Tree, manager.GetGameEntityType(tree));

            // The static list holds only what AddStaticEntity put in, though shed is also a normal
            // entity.
            manager.AddStaticEntity(shed);
            Assert.Equal(new[] { shed }, manager.GetStaticEntities());
            manager.RemoveStaticEntity(shed);
            Assert.Empty(manager.GetStaticEntities());

            // Removal sends one message, disposes tree and takes it out of cell and type lookups.
            manager.RemoveEntity(tree);
            Assert.Equal(new[] { tree }, removed.Single().Entities);
            Assert.True(tree.Disposed);
            Assert.Equal(new[] { house }, manager.GetNonGroundEntitiesAt(C(3, 3), true));
            Assert.Empty(manager.GetEntitiesOfType(TestType.Tree));

            // Disposing the manager is expected to dispose the entities it holds.
            manager.Dispose();
            Assert.True(house.Disposed && ground.Disposed && agent.Disposed);
        }

        [Fact]
        public void ManagerIgnoresEntitiesItDoesNotHold()
        {
            var bus = new MessageBus();
            var manager = new EntityManager(bus);
            var stranger = Entity(bus, GameObject, 0, 0, new CellSet(0, 0, 1, 1));

            // The stranger was built with the manager's bus but never added, so its move must not
            // make the manager track it.
            stranger.Spatial.Move(1, 0);

            Assert.Empty(manager.GetEntitiesAt(C(1, 0)));
            Assert.Empty(manager.GetEntitiesOfType(TestType.House));
        }

        /// <summary>
        /// Records each notification and its disposal as text in Heard, so tests can check their
        /// order.
        /// </summary>
        class Listener : IGameEntityModule, IGameEntityStateListener, IGameEntityManagerListener, IDisposable
        {
            public GameEntity Owner { get; set; }
            public readonly List<string> Heard = new List<string>();

            public void OnEntityStateChanged(GameEntityState oldState, GameEntityState newState)
            {
                Heard.Add("state " + oldState + " " + newState);
            }

            public void OnNewEntityManager(IEntityManager oldManager)
            {
                // Anything that is not an EntityManager is written as null, including what
                // EntityManager reads after being set to null.
                Heard.Add("manager " + (oldManager is EntityManager ? "entity" : "null") + " to " + (Owner.EntityManager is EntityManager ? "entity" : "null"));
            }

            public void Dispose()
            {
                // Expected to show owner: modules are disposed before their Owner is cleared.
                Heard.Add("disposed by " + (Owner == null ? "none" : "owner"));
            }
        }

        [Fact]
        public void EntityIsBuiltFromModules()
        {
            var entity = new GameEntity();
            var listener = new Listener();
            var renderer = new SpriteRenderModule { Layer = GameObject };
            entity.AddModule(listener);
            // Any object can be a module; a string has no Owner to set.
            entity.AddModule("plain object");
            entity.Renderer = renderer;

            Assert.Same(entity, listener.Owner);
            Assert.Same(entity, renderer.Owner);
            Assert.True(entity.HasModule<IGameEntityStateListener>());
            Assert.True(entity.HasModule(typeof(string)));
            Assert.False(entity.HasModule<SpatialModule>());
            Listener found;
            Assert.True(entity.HasModule(out found));
            Assert.Same(listener, found);
            Assert.Same(listener, entity.GetModule<IGameEntityManagerListener>());
            Assert.Null(entity.GetModule<SpatialModule>());
            // Modules come in adding order, and the renderer set through its property is not among
            // them.
            Assert.Equal(new object[] { listener, "plain object" }, entity.GetModules<object>());

            // Setting the same state again still notifies, with old and new both Undefined.
            entity.CurrentState = GameEntityState.Undefined;
            var manager = new EntityManager(new MessageBus());
            entity.EntityManager = manager;
            entity.EntityManager = null;
            Assert.Equal(new[] { "state Undefined Undefined", "manager null to entity", "manager entity to null" }, listener.Heard);
            // After being set to null, EntityManager still answers lookups, here with nothing.
            Assert.Empty(entity.EntityManager.GetEntitiesAt(C(0, 0)));

            entity.RemoveModules<Listener>();
            Assert.Equal("disposed by owner", listener.Heard.Last());
            Assert.Null(listener.Owner);
            Assert.False(entity.HasModule<Listener>());
        }

        [Fact]
        public void DisposingAnEntityDetachesItsModules()
        {
            var entity = new GameEntity();
            var listener = new Listener();
            entity.AddModule(listener);
            entity.Renderer = new SpriteRenderModule();

            entity.Dispose();
            // A second Dispose changes nothing: Heard still holds one entry.
            entity.Dispose();

            Assert.True(entity.Disposed);
            Assert.Equal(new[] { "disposed by owner" }, listener.Heard);
            Assert.Null(listener.Owner);
            Assert.Null(entity.Renderer);
            // The manager reference stays set after disposal, while Renderer and the modules are
            // cleared.
            Assert.NotNull(entity.EntityManager);
            Assert.Empty(entity.GetModules<object>());
        }

        [Fact]
        public void EntityTypesAreNamedOnce()
        {
            var house = TestType.House;

            // Casting a name gives back the very instance created for it.
            Assert.Same(house, (GameEntityType)"house");
            Assert.Equal("house", (string)house);
            // A second type with a taken name throws.
            Assert.Throws<InvalidOperationException>(() => new TestType("house"));
            // A name no type was created for cannot be cast.
            Assert.Throws<InvalidCastException>(() => (GameEntityType)"castle");
            Assert.Equal(house, (object)TestType.House);
            Assert.NotEqual(house, (object)TestType.Tree);
            Assert.False(house.Equals("house"));
        }
    }
}
