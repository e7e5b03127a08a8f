namespace GalsaNia.Core.Game.Input
{
	/// <summary>
	///   An input mode that starts at the cell the world view shows.
	/// </summary>
	public interface IStartPositionInputMode : IInputMode
	{
		Cell StartPosition { set; }
	}
}
