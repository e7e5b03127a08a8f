using System;

namespace GalsaNia.Core.Game
{
	/// <summary>
	/// A rectangle of values addressed by world coordinates; right and bottom are exclusive.
	/// </summary>
	public class Array2D<T>
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		T[,] _values;

		public Array2D(int left, int top, int width, int height)
		{
			this.left = left;
			this.top = top;
			right = left + width;
			bottom = top + height;
			_values = new T[width, height];
		}

		/// <summary>
		/// The value at (x, y), or outside when (x, y) lies beyond the bounds.
		/// </summary>
		public T get(int x, int y, T outside)
		{
			return localGet(x - left, y - top, outside);
		}

		public void set(int x, int y, T value)
		{
			_values[x - left, y - top] = value;
		}

		/// <summary>
		/// Like get, with x and y counted from left and top.
		/// </summary>
		public T localGet(int x, int y, T outside)
		{
			if(x < 0 || y < 0 || x >= right - left || y >= bottom - top)
				return outside;
			return _values[x, y];
		}

		/// <summary>
		/// A copy of the part of this array that lies inside the given rectangle.
		/// </summary>
		public Array2D<T> clipped(int x, int y, int width, int height)
		{
			int l = Math.Max(x, left), t = Math.Max(y, top);
			int r = Math.Min(x + width, right), b = Math.Min(y + height, bottom);
			var result = new Array2D<T>(l, t, Math.Max(r - l, 0), Math.Max(b - t, 0));
			for(int i = l; i < r; i++)
				for(int j = t; j < b; j++)
					result.set(i, j, get(i, j, default(T)));
			return result;
		}

		public Array2D<T> clone()
		{
			return clipped(left, top, right - left, bottom - top);
		}
	}
}
