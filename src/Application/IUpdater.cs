namespace GalsaNia.Core.Application
{
	/// <summary>
	/// Handed in by the game: calls its updatables every frame.
	/// </summary>
	public interface IUpdater
	{
		void AddUpdatable(IUpdatable updatable);
	}
}
