namespace GalsaNia.Core.Game
{
	/// <summary>
	/// A cell of the world grid, equal to every other cell with the same X and Y.
	/// </summary>
	public class Cell
	{
		/// <summary>
		/// Stands for no cell; it lies far from any cell of a map.
		/// </summary>
		public static readonly Cell Empty = new Cell(int.MinValue, int.MinValue);

		public int X { get; private set; }
		public int Y { get; private set; }

		private Cell(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static Cell GetCell(int x, int y)
		{
			return new Cell(x, y);
		}

		public Cell Translated(int dx, int dy)
		{
			return new Cell(X + dx, Y + dy);
		}

		public override bool Equals(object obj)
		{
			var cell = obj as Cell;
			return !ReferenceEquals(cell, null) && cell.X == X && cell.Y == Y;
		}

		public override int GetHashCode()
		{
			return X * 31 + Y;
		}

		public static bool operator ==(Cell a, Cell b)
		{
			if(ReferenceEquals(a, null))
				return ReferenceEquals(b, null);
			return a.Equals(b);
		}

		public static bool operator !=(Cell a, Cell b)
		{
			return !(a == b);
		}
	}
}
