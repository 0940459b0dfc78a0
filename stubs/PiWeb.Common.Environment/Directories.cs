// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Environment): the program's and the settings folders.
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.Environment {
	/// <summary>
	/// The user, all-users and global settings folders lie under one base folder: the one set in
	/// <see cref="SettingsBaseDirectory"/>, else the one named by the environment variable
	/// PIWEB_SETTINGS_DIR, else "PiWeb" in the local application data folder.
	/// </summary>
	public static class Directories {
		public const string SettingsDirectoryVariable = "PIWEB_SETTINGS_DIR";

		private static string _SettingsBaseDirectory;

		public static string SettingsBaseDirectory {
			get {
				if (!string.IsNullOrEmpty(_SettingsBaseDirectory))
					return _SettingsBaseDirectory;
				var fromEnvironment = System.Environment.GetEnvironmentVariable(SettingsDirectoryVariable);
				if (!string.IsNullOrEmpty(fromEnvironment))
					return fromEnvironment;
				return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PiWeb");
			}
			set => _SettingsBaseDirectory = value;
		}

		/// <summary>The folder of the running program.</summary>
		public static string PiWebBaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

		public static string PiWebUserSettingsDir => Path.Combine(SettingsBaseDirectory, "User");

		public static string PiWebAllUserSettingsDir => Path.Combine(SettingsBaseDirectory, "AllUsers");

		public static string PiWebGlobalSettingsDir => Path.Combine(SettingsBaseDirectory, "Global");
	}
}
