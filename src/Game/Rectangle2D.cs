/*
 * An integer rectangle by corner and size; its values change only through Reset, which the
 * constructor calls too.
 */
namespace GalsaNia.Core.Game
{
	public class Rectangle2D
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		public Rectangle2D(int x, int y, int width, int height)
		{
			Reset(x, y, width, height);
		}

		public void Reset(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
