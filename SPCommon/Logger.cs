using System;
using System.IO;

namespace SPCommon
{
	/// <summary>
	/// Appends dated lines to the log file in the MSP data folder.
	/// </summary>
	public static class Logger
	{
		public static class Level
		{
			public const int Dbg = 0;
			public const int Info = 1;
			public const int Normal = 2;
		}

		public static void Log(int level, string message)
		{
			string logFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSP\\_log";
			try
			{
				File.AppendAllText(logFile, String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
			}
			catch
			{
				// Logging never breaks the caller, for instance when the folder is missing.
			}
		}
	}
}
