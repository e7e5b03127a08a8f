namespace GalsaNia.Core.WebServices
{
	/// <summary>
	/// Handed in by the game: turns objects into JSON text and back.
	/// </summary>
	public interface IJsonConverter
	{
		string SerializeObject(object value);

		T DeserializeObject<T>(string text);
	}
}
