/*
 * Holds one log entry, pairing its importance and message with the local time it was created.
 */
using System;
using static CloudClient.Export.Log;

namespace CloudClient.Export
{
	public class LogItem
	{
		public string Message;
		public DateTime Time;
		public LogImportance Importance;

		public LogItem(LogImportance importance, string message)
		{
			Importance = importance;
			Message = message;
			Time = DateTime.Now;
		}
	}
}
