// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework): loads and saves versioned JSON configuration trees.
using System;
using System.Collections.Generic;
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework {
	/// <summary>
	/// Reads a configuration tree from its locations (the first that holds one), upgrades it with the
	/// upgrade handler, and writes trees and objects to every location.
	/// </summary>
	public class ConfigurationStorage {
		private const string VersionProperty = "Version";

		private readonly IUpgradeHandler _UpgradeHandler;
		private readonly JsonSerializer _Serializer;
		private readonly List<ConfigurationLocation> _Locations = new List<ConfigurationLocation>();

		/// <param name="upgradeHandler">reads and upgrades versions</param>
		/// <param name="serializer">serializer for objects; null for the one of <see cref="JsonSerializationHelper"/></param>
		public ConfigurationStorage(IUpgradeHandler upgradeHandler, JsonSerializer serializer = null) {
			_UpgradeHandler = upgradeHandler ?? new NullUpgradeHandler();
			_Serializer = serializer ?? JsonSerializationHelper.CreateSerializer();
		}

		public void AddLocation(ConfigurationLocation location) {
			_Locations.Add(location);
		}

		/// <summary>
		/// Returns the upgraded tree of the first location that holds one, or null. With a message buffer,
		/// a location that cannot be read or upgraded is recorded there and skipped; without one its ConfigException is thrown.
		/// </summary>
		public JToken LoadConfigurationTree(LevelMessageBuffer messages = null) {
			foreach (var location in _Locations) {
				JToken tree;
				try {
					tree = location.Load();
					if (tree == null)
						continue;
					try {
						_UpgradeHandler.Upgrade(tree);
					} catch (Exception exception) when (!(exception is ConfigException)) {
						throw new ConfigException("Cannot upgrade the configuration of " + location + ": " + exception.Message, exception);
					}
				} catch (ConfigException exception) when (messages != null) {
					messages.Add(Level.Error, "Cannot read configuration from " + location + ": " + exception.Message, exception);
					continue;
				}
				return tree;
			}
			return null;
		}

		public void SaveConfigurationTree(JToken tree) {
			foreach (var location in _Locations)
				location.Save(tree);
		}

		public void SaveConfiguration(object configuration) {
			SaveConfigurationTree(CreateObjectTree(configuration));
		}

		/// <summary>Serializes the object and stamps the handler's expected version on it.</summary>
		public JToken CreateObjectTree(object configuration) {
			var tree = JToken.FromObject(configuration, _Serializer);
			var version = _UpgradeHandler.ExpectedVersion;
			if (version != null && tree is JObject jObject) {
				jObject.Remove(VersionProperty);
				jObject.AddFirst(new JProperty(VersionProperty, version.ToString()));
			}
			return tree;
		}

		public static T CreateInstance<T>(JToken tree) {
			return tree.ToObject<T>(JsonSerializationHelper.CreateSerializer());
		}
	}
}
