// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions): errors while reading or writing a configuration.
using System;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions {
	/// <summary>A configuration could not be read, converted or written.</summary>
	public class ConfigException : Exception {
		public ConfigException(string message, Exception innerException = null) : base(message, innerException) { }
	}

	/// <summary>The zip archive of a configuration has no entry of the expected name.</summary>
	public class ConfigZipEntryException : ConfigException {
		public ConfigZipEntryException(string entryName) : base("The archive has no entry '" + entryName + "'.") {
			EntryName = entryName;
		}

		public string EntryName { get; }
	}
}
