namespace GalsaNia.Core.Game.Input
{
	/// <summary>
	///   Handed in by the game: the cell its world view shows.
	/// </summary>
	public interface IWorldPositionProvider
	{
		Cell GetCurrentWorldViewCell();
	}
}
