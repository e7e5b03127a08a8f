/*
 * Prints each message to the console after its level, as in [Error] text.
 */
using System;

namespace GalsaNia.Core.Utils
{
	public static class Logger
	{
		public static void Log(string message, LogLevel level)
		{
			Console.WriteLine("[" + level + "] " + message);
		}
	}
}
