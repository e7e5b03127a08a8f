/*
 * Registers the bus, places a building and a worker that both cover cell (3, 3), and prints who
 * stands on chosen cells before and after the building moves, then its rim cells. It ends by
 * writing three values and reading them back, in the same order, through a second serializer built
 * over the first one's buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Game.Entities.Modules;
using GalsaNia.Core.Messages;
using GalsaNia.Core.Service;

// Joins the library's parts as a game would: one bus, one entity manager, a 3x3 building and a
// one-cell agent on the grid.
var bus = new MessageBus();
// Keyed by the interface type, so only GetService<IMessageBus>() finds this bus.
ServiceLocator.Instance.AddService<IMessageBus>(bus);
var manager = new EntityManager(bus);

var building = new GameEntity();
building.Renderer = new SpriteRenderModule { SpriteName = "building", Layer = SilentEntityManager.LAYER_GAME_OBJECT };
building.Spatial = new SpatialModule(building);
building.AddModule(new SpatialStatePublisherModule(bus));
var border = new BorderModule();
building.AddModule(border);
building.Spatial.Init(2, 2, new CellSet(0, 0, 3, 3));

var agent = new GameEntity();
agent.Renderer = new SpriteRenderModule { SpriteName = "worker", Layer = SilentEntityManager.LAYER_AGENT };
agent.Spatial = new SimpleSpatialModule(agent);
agent.AddModule(new SpatialStatePublisherModule(bus));
agent.Spatial.Init(3.5f, 3.5f, new CellSet(0, 0, 1, 1));

manager.AddEntities(new[] { building, agent });

string Cells(IEnumerable<Cell> cells) =>
    string.Join(" ", cells.OrderBy(c => c.Y).ThenBy(c => c.X).Select(c => "(" + c.X + "," + c.Y + ")"));
// The cast requires every non-ground entity found to have a SpriteRenderModule.
void PrintCell(int x, int y) =>
    Console.WriteLine("On (" + x + "," + y + "): " + string.Join(", ",
        manager.GetNonGroundEntitiesAt(Cell.GetCell(x, y)).Select(e => ((SpriteRenderModule)e.Renderer).SpriteName)));

PrintCell(3, 3);
// The 3x3 footprint from anchor (2, 2) covers (2..4, 2..4); shifted by (4, 0) it covers (6..8,
// 2..4), leaving only the worker on (3, 3).
building.Spatial.Move(4, 0);
Console.WriteLine("Building moved to (" + building.Spatial.Cell.X + "," + building.Spatial.Cell.Y + ")");
PrintCell(3, 3);
PrintCell(7, 3);
Console.WriteLine("Rim cells: " + Cells(border.RimCells));

var writer = BinarySerializer.CreateSerializer();
writer.Write(42);
writer.Write("tile");
writer.WriteEnumerable(new[] { 1.5f, -2f });
var reader = BinarySerializer.CreateSerializer(writer.GetBuffer());
Console.WriteLine("Read back: " + reader.Read<int>() + ", " + reader.Read<string>() + ", [" + string.Join(", ", reader.ReadEnumerable<float>()) + "]");
