/*
 * Checks the border module and the tile chunks behind it: how a cell shape splits into rim, inner
 * and spot cells, how tile type bits sort tiles, and how a map of terrain ids is cut into
 * connected chunks. The border module sits on an entity with a 3-by-3 shape and must follow the
 * entity's moves. Chunks are also built from cell sets or from a pair of maps, then queried,
 * edited, moved and measured, with bounds read after updateBounds.
 */
using System.Linq;
using GalsaNia.Core.Game;
using GalsaNia.Core.Game.Entities;
using GalsaNia.Core.Game.Entities.Modules;
using GalsaNia.Core.Messages;
using Xunit;
using static GalsaNia.Core.Tests.World;

namespace GalsaNia.Core.Tests
{
    public class TerrainTests
    {
        /// <summary>
        /// Places a 3-by-3 shape at 10,10, covering 10 to 12 on both axes, and hands back the
        /// border module added to it.
        /// </summary>
        static GameEntity SquareWithBorder(out BorderModule border)
        {
            var entity = Entity(new MessageBus(), SilentEntityManager.LAYER_GAME_OBJECT, 10, 10, new CellSet(0, 0, 3, 3));
            border = new BorderModule();
            entity.AddModule(border);
            return entity;
        }

        [Fact]
        public void BorderModuleOutlinesTheShapeAndFollowsItsMoves()
        {
            BorderModule border;
            var entity = SquareWithBorder(out border);

            // The 8 outer cells are rim, 11,11 in the middle is inner, and the spot cells lie just
            // outside the middle of each side; the chunk has all 9 tiles.
            Assert.Equal(8, border.RimCells.Count);
            Assert.Equal(new[] { (11, 11) }, Sorted(border.InnerCells));
            Assert.Equal(new[] { (9, 11), (11, 9), (11, 13), (13, 11) }, Sorted(border.SpotCells));
            Assert.Equal(9, border.GetChunk().tiles.Count);

            // A move of 5 in x shifts the inner cell to 16,11 and takes the rim with it, so 10,10
            // is no longer rim.
            entity.Spatial.Move(5, 0);
            Assert.Equal(new[] { (16, 11) }, Sorted(border.InnerCells));
            Assert.Contains(Cell.GetCell(17, 12), border.RimCells);
            Assert.DoesNotContain(Cell.GetCell(10, 10), border.RimCells);
        }

        [Fact]
        public void ShapeWithoutInnerCellsHasOnlyRim()
        {
            // A 2-by-2 square has no middle cell, so all 4 of its cells are rim.
            var entity = Entity(new MessageBus(), SilentEntityManager.LAYER_GAME_OBJECT, 0, 0, new CellSet(0, 0, 2, 2));
            var border = new BorderModule();
            entity.AddModule(border);

            Assert.Empty(border.InnerCells);
            Assert.Equal(4, border.RimCells.Count);
        }

        [Fact]
        public void SpotCellsOfASquareLieOutsideIt()
        {
            var square = new CellSet(0, 0, 3, 3);
            var chunk = TileChunk.buildFromSet(square);

            // Without corners only the four side cells come back; with corners there are 12, and
            // none of them lie inside the square.
            Assert.Equal(new[] { (-1, 1), (1, -1), (1, 3), (3, 1) }, Sorted(chunk.getSpotCells(false)));
            var withCorners = chunk.getSpotCells(true);
            Assert.Equal(12, withCorners.Count);
            Assert.DoesNotContain(withCorners, square.Contains);
        }

        [Fact]
        public void ChunkHandedOutByBorderModuleOwnsItsTiles()
        {
            BorderModule border;
            SquareWithBorder(out border);

            // Translating the chunk returned by GetChunk does not reach the module: the next
            // GetChunk still has a tile at 10,10.
            border.GetChunk().translate(100, 100);

            Assert.NotNull(border.GetChunk().getTile(10, 10));
        }

        [Fact]
        public void TileKindsFollowTheirBits()
        {
            // A tile counts as a corner only with one of the four CORNER types; CENTRAL, a pair of
            // tips and the value 15 do not.
            Assert.False(new Tile(0, 0, Tile.CENTRAL).isCorner());
            Assert.False(new Tile(0, 0, Tile.TIP_N | Tile.TIP_E).isCorner());
            Assert.False(new Tile(0, 0, 15).isCorner());
            Assert.All(new[] { Tile.CORNER_N, Tile.CORNER_E, Tile.CORNER_S, Tile.CORNER_W },
                type => Assert.True(new Tile(0, 0, type).isCorner()));
            Assert.True(new Tile(0, 0, Tile.TIP_N | Tile.TIP_E).isTip());
            Assert.False(new Tile(0, 0, Tile.CENTRAL).isTip());
            Assert.True(new Tile(0, 0, Tile.EDGE_SW).isEdge());
            Assert.False(new Tile(0, 0, Tile.CORNER_W).isEdge());
        }

        [Fact]
        public void BoundsOfTilesAtNegativeCoordinates()
        {
            // Bounds start at the lowest x and y, and the width is the difference of the extreme x
            // values, -3 - (-5) = 2, rather than the number of columns.
            var chunk = new TileChunk(1);
            chunk.tiles.Add(new Tile(-5, -4, 0));
            chunk.tiles.Add(new Tile(-3, -2, 0));

            chunk.updateBounds();

            Assert.Equal(new[] { -5, -4, 2, 2 },
                new[] { chunk.bounds.X, chunk.bounds.Y, chunk.bounds.Width, chunk.bounds.Height });
        }

        /// <summary>
        /// rows[y][x] lands at x,y, and the width comes from the first row, so every row must be at
        /// least that long.
        /// </summary>
        static Array2D<int> Map(int[][] rows)
        {
            var map = new Array2D<int>(0, 0, rows[0].Length, rows.Length);
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    map.set(x, y, rows[y][x]);
            return map;
        }

        [Fact]
        public void MapIsCutIntoConnectedChunksOfOneTerrain()
        {
            // No chunk of terrain 0 comes out of this map when 0 is passed as the third argument.
            var reference = Map(new[]
            {
                new[] { 2, 2, 0, 3, 3 },
                new[] { 2, 0, 0, 0, 3 },
                new[] { 0, 0, 2, 0, 0 },
            });
            // Each value is 10 * x + y, so a tile's type shows which cell it was taken from: the
            // tile at 4,1 gets 41.
            var transitions = Map(new[]
            {
                new[] { 0, 10, 20, 30, 40 },
                new[] { 1, 11, 21, 31, 41 },
                new[] { 2, 12, 22, 32, 42 },
            });

            // The three 2s at the top left touch and form one chunk, and the 3s at 3,0, 4,0 and
            // 4,1 form a second. The 2 at 2,2 touches the first group only at a corner, so it
            // becomes its own chunk.
            var chunks = TileChunk.extractChunksFromMap(reference, transitions, 0).ToList();

            Assert.Equal(new[] { 2, 3, 2 }, chunks.Select(c => c.terrainID));
            Assert.Equal(new[] { (0, 0), (0, 1), (1, 0) }, Sorted(chunks[0].tiles.Select(t => Cell.GetCell(t.x, t.y))));
            Assert.Equal(41, chunks[1].getTile(4, 1).type);
            Assert.Single(chunks[2].tiles);
            // Reading 0,0 afterwards still gives 2, so extraction leaves the reference map as it
            // was.
            Assert.Equal(2, reference.get(0, 0, -1));

            // Limited to the rectangle from x 3 with width 2, only the chunk of 3s remains, with
            // its 3 tiles.
            var clipped = TileChunk.extractChunksFromMap(reference, transitions, 0, new Rectangle2D(3, 0, 2, 3)).ToList();
            Assert.Equal(3, clipped.Single().terrainID);
            Assert.Equal(3, clipped.Single().tiles.Count);
        }

        [Fact]
        public void ChunkBuiltFromASetIsQueriedAndEdited()
        {
            var cells = new CellSet(0, 0, 3, 3);
            // The square minus 0,0 leaves 8 cells, and each tile's type follows from its
            // neighbours: 1,1 becomes TIP_W, 2,0 CORNER_S, and 0,1 and 1,0 CORNER_W, with no inner
            // cells.
            cells.Remove(new CellSet(0, 0, 1, 1));
            var chunk = TileChunk.buildFromSet(cells);

            Assert.Equal(Tile.TIP_W, chunk.getTile(1, 1).type);
            Assert.Equal(Tile.CORNER_S, chunk.getTile(2, 0).type);
            Assert.Equal(new[] { (0, 1), (1, 0) }, Sorted(chunk.getCellsByType(Tile.CORNER_W)));
            Assert.Empty(chunk.getInnerCells());

            // Dropping both CORNER_W tiles and 1,1 leaves 5 of 8. Moving by 10 in x takes 2,2 to
            // 12,2, and the bounds then start at 10,0 and measure 2 by 2.
            chunk.removeAll(Tile.CORNER_W);
            chunk.removeTile(1, 1);
            chunk.translate(10, 0);
            chunk.updateBounds();

            Assert.Equal(5, chunk.tiles.Count);
            Assert.Null(chunk.getTile(11, 1));
            Assert.NotNull(chunk.getTile(12, 2));
            Assert.Equal(new[] { 10, 0, 2, 2 },
                new[] { chunk.bounds.X, chunk.bounds.Y, chunk.bounds.Width, chunk.bounds.Height });
        }
    }
}
