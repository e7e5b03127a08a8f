/*
 * Checks an entity's spatial part against the entity manager's lookup by cell and against the
 * messages on the bus. The constructor subscribes to the moved, rotated and deformed messages and
 * turns each one into a text line with the count of cells held before the change, so a test can
 * compare the whole list in order. Each test adds its entity to the manager and clears any
 * messages from that. It then moves, turns, reshapes or resets the entity and checks its cells and
 * what the manager lists at chosen cells.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Messages;
using Xunit;
using static GalsaNia.Core.Tests.World;

namespace GalsaNia.Core.Tests
{
    public class SpatialTests
    {
        readonly MessageBus _bus = new MessageBus();
        readonly EntityManager _manager;
        readonly List<string> _messages = new List<string>();

        public SpatialTests()
        {
            // The manager is built on the same bus that the subscriptions below listen to.
            _manager = new EntityManager(_bus);
            _bus.Subscribe<EntityMovedMessage>(m => _messages.Add("moved " + m.OldCell.X + "," + m.OldCell.Y + " to " + m.NewCell.X + "," + m.NewCell.Y + " from " + m.OldOccupiedCells.Count()));
            _bus.Subscribe<EntityRotatedMessage>(m => _messages.Add("rotated from " + m.OldOccupiedCells.Count()));
            _bus.Subscribe<EntityDeformedMessage>(m => _messages.Add("deformed from " + m.OldOccupiedCells.Count()));
        }

        [Fact]
        public void EntityMovesTurnsAndChangesShapeOnTheGrid()
        {
            var entity = Entity(_bus, SilentEntityManager.LAYER_GAME_OBJECT, 5, 5, new CellSet(0, 0, 2, 1));
            var spatial = entity.Spatial;
            _manager.AddEntity(entity);
            _messages.Clear();

            // Move adds to the float position: 5 + 1.5 = 6.5 and 5 + 0.25 = 5.25, so the cell
            // becomes 6,5 and the two-cell shape covers 6,5 and 7,5, while 5,5 is empty.
            spatial.Move(1.5f, 0.25f);
            Assert.Equal(C(6, 5), spatial.Cell);
            Assert.Equal(new[] { 6.5f, 5.25f }, new[] { spatial.X, spatial.Y });
            Assert.Empty(_manager.GetEntitiesAt(C(5, 5)));
            Assert.Equal(new[] { entity }, _manager.GetEntitiesAt(C(7, 5)));

            // Adding 0.25 keeps the cell at 6,5 and sends no message; MoveTo then jumps to 2,3,
            // which gives the second moved line.
            spatial.Move(0.25f, 0);
            spatial.MoveTo(2, 3);
            Assert.Equal(new[] { (2, 3), (3, 3) }, Sorted(spatial.OccupiedCells));

            // 450 is kept as 90, and the 2-by-1 shape now lies along y at 2,3 and 2,4, so the
            // manager drops the entity from 3,3.
            spatial.Rotation = 450;
            Assert.Equal(90, spatial.Rotation);
            Assert.Equal(new[] { (2, 3), (2, 4) }, Sorted(spatial.OccupiedCells));
            Assert.Equal(new[] { entity }, _manager.GetEntitiesAt(C(2, 4)));
            Assert.Empty(_manager.GetEntitiesAt(C(3, 3)));

            // Added cells are given in world coordinates and then move with the entity: after a
            // move of -2 in x, 3,3 is at 1,3. Each change of shape sends a deformed message with
            // the earlier count.
            spatial.AddGlobalOccupiedCells(new CellSet(3, 3, 1, 1));
            Assert.Equal(new[] { (2, 3), (2, 4), (3, 3) }, Sorted(spatial.OccupiedCells));
            Assert.Equal(new[] { entity }, _manager.GetEntitiesAt(C(3, 3)));
            spatial.Move(-2, 0);
            Assert.Equal(new[] { (0, 3), (0, 4), (1, 3) }, Sorted(spatial.OccupiedCells));

            spatial.RemoveGlobalOccupiedCells(new CellSet(0, 4, 1, 1));
            Assert.Equal(new[] { (0, 3), (1, 3) }, Sorted(spatial.OccupiedCells));
            Assert.Empty(_manager.GetEntitiesAt(C(0, 4)));

            // A half turn about 0,3 gives cells -1,3 and 0,3 and moves the entity's own cell to
            // -1,3, yet only a rotated message is sent, with no moved message.
            spatial.RotateAround(0, 3, 180);
            Assert.Equal(new[] { (-1, 3), (0, 3) }, Sorted(spatial.OccupiedCells));
            Assert.Equal(C(-1, 3), spatial.Cell);
            Assert.Equal(new[] { entity }, _manager.GetEntitiesAt(C(-1, 3)));

            Assert.Equal(new[] { "moved 5,5 to 6,5 from 2", "moved 6,5 to 2,3 from 2", "rotated from 2",
                "deformed from 2", "moved 2,3 to 0,3 from 3", "deformed from 3", "rotated from 2" }, _messages);

            // After Init, cells 5,5 and 5,6 show that the shape still lies along y.
            spatial.Init(5, 5, new CellSet(0, 0, 2, 1));
            Assert.Equal(new[] { (5, 5), (5, 6) }, Sorted(spatial.OccupiedCells));
        }

        [Fact]
        public void ResetTellsOfNewShapeBeforeNewCell()
        {
            var shape = new CellSet(0, 0, 1, 1);
            var entity = Entity(_bus, SilentEntityManager.LAYER_GAME_OBJECT, 0, 0, shape);
            var spatial = entity.Spatial;
            _manager.AddEntity(entity);
            _messages.Clear();

            // Resets that change neither the cell, since 0.5 stays in cell 0, nor the shape, since
            // the set is equal, send no message.
            spatial.Reset(0.5f, 0, shape);
            spatial.Reset(0, 0, new CellSet(0, 0, 1, 1));
            Assert.Empty(_messages);

            // A reset that changes both sends deformed before moved, and each counts the single
            // cell held before.
            spatial.Reset(4, 4, new CellSet(0, 0, 2, 1));

            Assert.Equal(new[] { "deformed from 1", "moved 0,0 to 4,4 from 1" }, _messages);
            Assert.Equal(new[] { (4, 4), (5, 4) }, Sorted(spatial.OccupiedCells));
            Assert.Equal(new[] { entity }, _manager.GetEntitiesAt(C(5, 4)));
            Assert.True(spatial.Occupies(C(5, 4)));
            // ToLocal subtracts the origin, 5,4 minus 4,4 giving 1,0, and ToGlobal adds it back.
            Assert.Equal(C(1, 0), spatial.ToLocal(C(5, 4)));
            Assert.Equal(C(5, 4), spatial.ToGlobal(C(1, 0)));
        }

        [Fact]
        public void AgentMovesByWholeCellsAndKeepsItsOffset()
        {
            var agent = Agent(_bus, 3.25f, 4.5f);
            var spatial = agent.Spatial;
            _manager.AddEntity(agent);
            _messages.Clear();

            // 3.25 + 0.5 = 3.75 stays in cell 3, so there is no message; adding 0.9 reaches 4.65,
            // which is in cell 4.
            spatial.Move(0.5f, 0.25f);
            Assert.Empty(_messages);
            spatial.Move(0.9f, 0);
            Assert.Equal(C(4, 4), spatial.Cell);
            Assert.Equal(4.65f, spatial.X, 3);
            Assert.Equal(new[] { agent }, _manager.GetNonGroundEntitiesAt(C(4, 4)));

            // MoveTo with a cell keeps the offset inside the cell, so 4.65 becomes 7.65; moving to
            // the same cell again sends no second message.
            spatial.MoveTo(C(7, 7));
            Assert.Equal(7.65f, spatial.X, 3);
            spatial.MoveTo(C(7, 7));
            spatial.MoveTo(1.5f, 2.25f);
            Assert.Equal(new[] { 1.5f, 2.25f }, new[] { spatial.X, spatial.Y });
            // Resetting to the cell it already holds adds no message, and the manager lists the
            // agent only at its new cell.
            spatial.Reset(1, 2, new CellSet(0, 0, 1, 1));

            Assert.Equal(new[] { "moved 3,4 to 4,4 from 1", "moved 4,4 to 7,7 from 1", "moved 7,7 to 1,2 from 1" }, _messages);
            Assert.Equal(new[] { agent }, _manager.GetNonGroundEntitiesAt(C(1, 2)));
            Assert.Empty(_manager.GetNonGroundEntitiesAt(C(4, 4)));
        }
    }
}
