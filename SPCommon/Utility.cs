using System;
using System.IO;
using Microsoft.Win32;

namespace SPCommon
{
	/// <summary>
	/// Settings stored under SOFTWARE\app\section, and the program's own folder.
	/// </summary>
	public static class Utility
	{
		public static string GetSettingString(string app, string section, string key, string defaultValue)
		{
			object o = GetSetting(Registry.CurrentUser, app, section, key);
			return o == null ? defaultValue : o.ToString();
		}

		public static int GetSettingInt(string app, string section, string key, int defaultValue)
		{
			object o = GetSetting(Registry.CurrentUser, app, section, key);
			// A stored value that is not numeric makes Convert.ToInt32 throw, not return the
			// default.
			return o == null ? defaultValue : Convert.ToInt32(o);
		}

		public static int GetLMSettingInt(string app, string section, string key, int defaultValue)
		{
			object o = GetSetting(Registry.LocalMachine, app, section, key);
			return o == null ? defaultValue : Convert.ToInt32(o);
		}

		/// <summary>
		/// Folder of the running program, without a trailing separator.
		/// </summary>
		public static string GetAppStartFolderPath()
		{
			// BaseDirectory normally ends with a separator, which is trimmed here.
			return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// A missing key or value gives null, and the callers turn that into their default.
		/// </summary>
		private static object GetSetting(RegistryKey root, string app, string section, string key)
		{
			using (RegistryKey regKey = root.OpenSubKey("SOFTWARE\\" + app + "\\" + section))
			{
				return regKey == null ? null : regKey.GetValue(key);
			}
		}
	}
}
