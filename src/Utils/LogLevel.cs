/*
 * Severity names that Logger prints in brackets before each message.
 */
namespace GalsaNia.Core.Utils
{
	public enum LogLevel
	{
		Log,
		Warning,
		Error
	}
}
