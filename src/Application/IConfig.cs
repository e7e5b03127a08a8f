namespace GalsaNia.Core.Application
{
	/// <summary>
	/// Handed in by the game: its settings by key.
	/// </summary>
	public interface IConfig
	{
		string GetValue(string key);
	}
}
