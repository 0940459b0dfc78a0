// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler): version handling of stored configuration trees.
using System;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler {
	/// <summary>Reads the version of a configuration tree and migrates older trees to the expected version.</summary>
	public interface IUpgradeHandler {
		/// <summary>The version written into new trees, or null for unversioned configurations.</summary>
		Version ExpectedVersion { get; }

		Version ReadVersion(JToken jToken);

		/// <summary>Migrates the tree in place.</summary>
		void Upgrade(JToken jToken);
	}

	/// <summary>For unversioned configurations: reads no version and changes nothing.</summary>
	public class NullUpgradeHandler : IUpgradeHandler {
		public Version ExpectedVersion => null;

		public Version ReadVersion(JToken jToken) {
			return null;
		}

		public void Upgrade(JToken jToken) { }
	}
}
