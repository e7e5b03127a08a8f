using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.Core.Game
{
	/// <summary>
	/// A set of cells, each held once.
	/// </summary>
	public class CellSet : IEnumerable<Cell>
	{
		HashSet<Cell> _cells = new HashSet<Cell>();

		/// <summary>
		/// Holds the cells of the rectangle; (0, 0, 0, 0) is empty.
		/// </summary>
		public CellSet(int x, int y, int width, int height)
		{
			Add(x, y, width, height);
		}

		public int Count
		{
			get { return _cells.Count; }
		}

		public bool Contains(Cell cell)
		{
			return _cells.Contains(cell);
		}

		public void Add(Cell cell)
		{
			_cells.Add(cell);
		}

		public void Add(int x, int y, int width, int height)
		{
			for(int i = x; i < x + width; i++)
				for(int j = y; j < y + height; j++)
					_cells.Add(Cell.GetCell(i, j));
		}

		public void Add(CellSet cells)
		{
			_cells.UnionWith(cells);
		}

		public void Remove(CellSet cells)
		{
			_cells.ExceptWith(cells);
		}

		public void Clear()
		{
			_cells.Clear();
		}

		/// <summary>
		/// The rectangle that covers every cell, width and height counted in cells; empty at
		/// (0, 0, 0, 0).
		/// </summary>
		public Rectangle2D Bounds
		{
			get
			{
				if(_cells.Count == 0)
					return new Rectangle2D(0, 0, 0, 0);
				var topLeft = GetTopLeftCell();
				return new Rectangle2D(topLeft.X, topLeft.Y, _cells.Max(c => c.X) - topLeft.X + 1, _cells.Max(c => c.Y) - topLeft.Y + 1);
			}
		}

		/// <summary>
		/// The cell at the smallest X and smallest Y; Cell.Empty for an empty set.
		/// </summary>
		public Cell GetTopLeftCell()
		{
			if(_cells.Count == 0)
				return Cell.Empty;
			return Cell.GetCell(_cells.Min(c => c.X), _cells.Min(c => c.Y));
		}

		public void Translate(int dx, int dy)
		{
			TranslatedCopyTo(dx, dy, this);
		}

		public CellSet Translated(int dx, int dy)
		{
			var result = new CellSet(0, 0, 0, 0);
			TranslatedCopyTo(dx, dy, result);
			return result;
		}

		/// <summary>
		/// Clears the target first; the target may be this set.
		/// </summary>
		public void TranslatedCopyTo(int dx, int dy, CellSet target)
		{
			target._cells = new HashSet<Cell>(_cells.Select(c => c.Translated(dx, dy)));
		}

		public void RotateAround(double x, double y, double radians)
		{
			RotatedAroundCopyTo(x, y, radians, this);
		}

		public CellSet RotatedAround(double x, double y, double radians)
		{
			var result = new CellSet(0, 0, 0, 0);
			RotatedAroundCopyTo(x, y, radians, result);
			return result;
		}

		/// <summary>
		/// Turns each cell about (x, y) and rounds it to a whole cell. Clears the target first; the
		/// target may be this set.
		/// </summary>
		public void RotatedAroundCopyTo(double x, double y, double radians, CellSet target)
		{
			double cos = Math.Cos(radians), sin = Math.Sin(radians);
			target._cells = new HashSet<Cell>(_cells.Select(c => Cell.GetCell(
				(int)Math.Round(x + (c.X - x) * cos - (c.Y - y) * sin),
				(int)Math.Round(y + (c.X - x) * sin + (c.Y - y) * cos))));
		}

		/// <summary>
		/// The mean X and Y of the cells; (0, 0) for an empty set.
		/// </summary>
		public void CalcBarycenter(out float x, out float y)
		{
			x = _cells.Count == 0 ? 0 : (float)_cells.Average(c => c.X);
			y = _cells.Count == 0 ? 0 : (float)_cells.Average(c => c.Y);
		}

		/// <summary>
		/// The cell nearest to (x, y); null for an empty set.
		/// </summary>
		public Cell GetClosest(float x, float y)
		{
			return _cells.OrderBy(c => (c.X - x) * (c.X - x) + (c.Y - y) * (c.Y - y)).FirstOrDefault();
		}

		/// <summary>
		/// An array over Bounds with value on the member cells and default(T) elsewhere.
		/// </summary>
		public Array2D<T> ToArray<T>(T value)
		{
			var bounds = Bounds;
			var array = new Array2D<T>(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			foreach(Cell c in _cells)
				array.set(c.X, c.Y, value);
			return array;
		}

		public IEnumerator<Cell> GetEnumerator()
		{
			return _cells.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
