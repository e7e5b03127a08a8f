using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.Core.Game
{
	//has type and location
	public class Tile
	{

		//binary representation of edges
		public const int CENTRAL = 0;
		/// <summary>
		/// Each corner is the OR of its two edges: CORNER_N = EDGE_NW | EDGE_NE = 1 + 2 = 3,
		/// CORNER_E = 2 + 4 = 6, CORNER_S = 4 + 8 = 12, CORNER_W = 8 + 1 = 9.
		/// </summary>
		public const int CORNER_N = 3;
		public const int CORNER_E = 6;
		public const int CORNER_S = 12;
		public const int CORNER_W = 9;
		/// <summary>
		/// Tips use bits 4 to 7, above the four edge bits, so any tip combination is a multiple of
		/// 16.
		/// </summary>
		public const int TIP_N = 16;
		public const int TIP_E = 32;
		public const int TIP_S = 64;
		public const int TIP_W = 128;
		public const int EDGE_NE = 2;
		public const int EDGE_SE = 4;
		public const int EDGE_SW = 8;
		public const int EDGE_NW = 1;


		public int x;
		public int y;
		public int type;

		public Tile(int cellX, int cellY, int transitionType)
		{
			x = cellX;
			y = cellY;
			type = transitionType;
		}

		public bool isEdge()
		{
			return type == EDGE_NE || type == EDGE_SE || type == EDGE_SW ||
				type == EDGE_NW;
		}

		public bool isTip()
		{
			// Any multiple of 16 counts, including tip combinations such as TIP_N | TIP_E = 48.
			return type % TIP_N == 0 && type != 0;
		}

		public bool isCorner()
		{
			return type == CORNER_N || type == CORNER_E || type == CORNER_S || type == CORNER_W;
		}
	}

	public class TileChunk
	{
		public int terrainID;
		public List<Tile> tiles;
		public Rectangle2D bounds; //in cell coords in world view

		/// <summary>
		/// Creates an empty TileChunk for the given terrain map id.
		/// </summary>
		public TileChunk(int terrainMapID)
		{
			terrainID = terrainMapID;
			tiles = new List<Tile>();
			bounds = new Rectangle2D(0, 0, 0, 0);
		}

		/// <summary>
		/// The clone gets copies of the tiles. Its bounds start at (0, 0, 0, 0) and are not copied.
		/// </summary>
		public TileChunk clone()
		{
			var res = new TileChunk(terrainID);
			res.tiles = tiles.Select(t => new Tile(t.x, t.y, t.type)).ToList();
			return res;
		}

		//Returns all cells asociated with this terrain coast
		public CellSet getRimCells()
		{

			// Any non-zero type counts, so tips as well as edges and corners are rim cells.
			var set = new CellSet(0, 0, 0, 0);
			foreach(Tile t in tiles)
				if(t.type != 0)
				{
					set.Add(t.x, t.y, 1, 1);
				}

			return set;
		}

		/// <summary>
		/// With includeCorners each set edge bit adds one neighbour, so a corner (two bits) adds
		/// two cells. Without it only single-edge tiles add a cell. Tips carry no edge bits and add
		/// nothing either way.
		/// </summary>
		public CellSet getSpotCells(bool includeCorners = false)
		{
			var set = new CellSet(0, 0, 0, 0);
			foreach(Tile t in tiles)
			{
				
				//include edges and corners
				if(includeCorners)
				{
					if((t.type & Tile.EDGE_NE) == Tile.EDGE_NE)
						//north
						set.Add(t.x, t.y + 1, 1, 1);
					if((t.type & Tile.EDGE_SE) == Tile.EDGE_SE)
						//east
						set.Add(t.x + 1, t.y, 1, 1);
					if((t.type & Tile.EDGE_SW) == Tile.EDGE_SW)
						//south
						set.Add(t.x, t.y - 1, 1, 1);
					if((t.type & Tile.EDGE_NW) == Tile.EDGE_NW)
						//west
						set.Add(t.x - 1, t.y, 1, 1);

				}
				else
				{					
					if(t.type == Tile.EDGE_NE)
						//north
						set.Add(t.x, t.y + 1, 1, 1);
					if(t.type == Tile.EDGE_SE)
						//east
						set.Add(t.x + 1, t.y, 1, 1);
					if(t.type == Tile.EDGE_SW)
						//south
						set.Add(t.x, t.y - 1, 1, 1);

					//west
					if(t.type == Tile.EDGE_NW)
						set.Add(t.x - 1, t.y, 1, 1);
				}                    
					
			}

			return set;
		}
			

		//Returns all innner cells
		public CellSet getInnerCells()
		{
			var set = new CellSet(0, 0, 0, 0);
			foreach(Tile t in tiles)
				if(t.type == 0)
					set.Add(t.x, t.y, 1, 1);

			return set;
		}

		public CellSet getCellsByType(int tileType)
		{
			var set = new CellSet(0, 0, 0, 0);
			foreach(Tile t in tiles)
				if(t.type == tileType)
					set.Add(t.x, t.y, 1, 1);

			return set;
		}

		public void clearBounds()
		{
			bounds = null;
		}

		/// <summary>
		/// Call only while bounds is set, because clearBounds leaves it null. Width and height are
		/// max minus min: tiles at x 2..5 give left 2, width 3, and a single tile gives 0. On an
		/// empty list the width comes out -33554430.
		/// </summary>
		public void updateBounds()
		{
			int top = 16777215;
			int left = 16777215;
			int bottom = -16777215;
			int right = -16777215;

			foreach(Tile t in tiles)
			{
				if(t.x < left)
					left = t.x;
				if(t.y < top)
					top = t.y;
				
				if(t.x > right)
					right = t.x;
				if(t.y > bottom)
					bottom = t.y;
			}

			bounds.Reset(left, top, right - left, bottom - top);
		}

		public Tile getTile(int cellX, int cellY)
		{
			foreach(var t in tiles)
			{
				if(t.x == cellX && t.y == cellY)
					return t;
			}

			return null;
		}

		public void translate(int x, int y)
		{
			foreach(var t in tiles)
			{
				t.x += x;
				t.y += y;
			}
		}

		/// <summary>
		/// Replaces the list instead of editing it, so code holding the old list still sees the
		/// removed tiles.
		/// </summary>
		public void removeAll(int type)
		{
			var kept = new List<Tile>();
			foreach(Tile t in tiles)
				if(t.type != type)
					kept.Add(t);

			tiles = kept;
		}

		public void removeTile(int cellX, int cellY)
		{
			for(int j = 0; j < tiles.Count; j++)
			{
				var t = tiles[j];
				if(t.x == cellX && t.y == cellY)
					tiles.RemoveAt(j);
			}
		}

		//Given a transition map id find the first tile. From this tile this method will
		//try to build the tile chunk.
		public void extractChunk(int x, int y, Array2D<int> remainingCells,
			Array2D<int> transitionMap, int chunkMapId)
		{
            
			// The start cell is claimed without checking its value in remainingCells.
			extractThis(x, y, remainingCells, transitionMap);

			//now (true) extract other tiles
			int j = 0;
			// tiles doubles as the breadth-first queue: j walks it while extractThis appends. The
			// loop ends once every added tile has had its four neighbours checked.
			while(j < tiles.Count)
			{
                
				var t = tiles[j++];
				x = t.x;
				y = t.y;

				//If the neighbour cell is a transiton tile then use it
				//EAST
				if(remainingCells.get(x + 1, y, 0) == chunkMapId)
					extractThis(x + 1, y, remainingCells, transitionMap);
				//NORTH					
				if(remainingCells.get(x, y + 1, 0) == chunkMapId)
					extractThis(x, y + 1, remainingCells, transitionMap);
				//WEST
				if(remainingCells.get(x - 1, y, 0) == chunkMapId)
					extractThis(x - 1, y, remainingCells, transitionMap);
				//SOUTH					
				if(remainingCells.get(x, y - 1, 0) == chunkMapId)
					extractThis(x, y - 1, remainingCells, transitionMap);

                
			}
		}

		/// <summary>
		/// The cell is marked -1 before the tile is added, so neighbour checks never match it again
		/// and no cell enters the chunk twice.
		/// </summary>
		void extractThis(int x, int y, Array2D<int> remainingCells, Array2D<int> transitionMap)
		{
			//take this
			remainingCells.set(x, y, -1);
			int type = transitionMap.get(x, y, 0);
			this.tiles.Add(new Tile(x, y, type));
		}
			

		protected void addTiles(IEnumerable<Cell> members, Array2D<int> referenceMap, int baseMapId)
		{
			foreach(Cell c in members)
			{
				var trType = calcTransition(c.X, c.Y, referenceMap, baseMapId);
				tiles.Add(new Tile(c.X, c.Y, trType));
			}
		}

		/// <summary>
		/// Bits: 1 for (x-1, y), 2 for (x, y+1), 4 for (x+1, y), 8 for (x, y-1). Diagonals are read
		/// only when no side matched, so the result is either 0..15 or a tip sum 16..240, never
		/// both. Example: (x-1, y) and (x, y-1) match, giving 1 + 8 = 9 = CORNER_W.
		/// </summary>
		public static int calcTransition(int x, int y, Array2D<int> reference, int baseMapId)
		{
			int val = 0;
			if(reference.get(x - 1, y, baseMapId) == baseMapId)
				val++; //E
			if(reference.get(x, y + 1, baseMapId) == baseMapId)
				val += 2; //S
			if(reference.get(x + 1, y, baseMapId) == baseMapId)
				val += 4; //W
			if(reference.get(x, y - 1, baseMapId) == baseMapId)
				val += 8; //N

			//tips
			if(val == 0)
			{
				if(reference.get(x - 1, y + 1, baseMapId) == baseMapId)
					val += 16; //tipN
				if(reference.get(x + 1, y + 1, baseMapId) == baseMapId)
					val += 32; //tipE
				if(reference.get(x + 1, y - 1, baseMapId) == baseMapId)
					val += 64; //tipS
				if(reference.get(x - 1, y - 1, baseMapId) == baseMapId)
					val += 128; //tipW
			}


			return val;
		}

        
		public static TileChunk buildFromSet(CellSet cells)
		{
			var refM = cells.ToArray<int>(1);
			TileChunk tc = new TileChunk(1);
			tc.addTiles(cells, refM, 0);//inner cell type is 0
			return tc;
		}

		public static IEnumerable<TileChunk> extractChunksFromMap(Array2D<int> referenceMap,
		                                                          Array2D<int> transitionMap,
		                                                          int baseTerrainMapID,
		                                                          Rectangle2D clipRect = null)
		{
            
			TileChunk res;
			int total = 0;
			Array2D<int> wMap; //working map

			//Local preferred map
			if(clipRect != null)
				wMap = referenceMap.clipped(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height);
			else
				wMap = referenceMap.clone();

			var response = new List<TileChunk>();

			int left = wMap.left;
			int right = wMap.right;
			int top = wMap.top;
			int bottom = wMap.bottom;

			// Right and bottom are exclusive. Negative (claimed) cells and base terrain are
			// skipped. Every other cell seeds a chunk whose id is that cell's own value, and the
			// 4-connected cells with that value join it.
			for(int j = top; j < bottom; j++)
				for(int k = left; k < right; k++)
				{

					var centralVal = wMap.get(k, j, baseTerrainMapID);
					//skip already claimed cells ID = -1
					if(centralVal < 0 || centralVal == baseTerrainMapID)
						continue;


					//Found a central tile

					//WARN:THE INTERNAL TILE CHUNK MAPID IS DIFFERENT FROM THE BASE MAP ID

					//Connect them creating the TileChunks
					res = new TileChunk(centralVal);

					res.extractChunk(k, j, wMap, transitionMap, centralVal);

					response.Add(res);
					total += res.tiles.Count;
                    
				}


			return response;
		}

		/// <summary>
		/// Depth-first flood over 4-connected cells equal to id. Neighbours are pushed unchecked
		/// and filtered when popped. Writing -1 into map keeps each cell from being added twice.
		/// </summary>
		protected static void flood(Array2D<int> map, int x, int y, int id, List<Cell> result)
		{
			Stack<Cell> stack = new Stack<Cell>();

			Cell cell = Cell.GetCell(x, y);//starting point

			while(cell != null)
			{
				if(map.localGet(cell.X, cell.Y, 0) == id)
				{
					result.Add(cell);
					map.set(cell.X, cell.Y, -1);//not processed again
					stack.Push(Cell.GetCell(cell.X - 1, cell.Y));
					stack.Push(Cell.GetCell(cell.X, cell.Y - 1));
					stack.Push(Cell.GetCell(cell.X, cell.Y + 1));
					stack.Push(Cell.GetCell(cell.X + 1, cell.Y));
				}
             
				cell = stack.Count > 0 ? stack.Pop() : null;
			}                       
		}
	}
}
