/*
 * Reads and writes the access settings JSON document of a database connection, keeping the loaded
 * tree in memory along with the string found under ImportConfigurations.Password. The constructor
 * builds a ConfigurationStorage with one raw-data location named by Filename, then loads the tree
 * once and reads the password from it. If loading throws ConfigException, the tree stays null,
 * AccessSettingsFileExists reports false and the password is empty. Setting ConfigurationPassword
 * passes the value through StringHashTools.HashPassword, patches or rebuilds the tree, and saves
 * it through the same storage. Storage errors are logged rather than thrown.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.AccessSettings
{
	using Newtonsoft.Json.Linq;
	using Zenlelio.WELVIREL.PiWeb.Common.Strings;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
	using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location;
	using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;

	/// <summary>
	/// Defines an abstraction of the access setting located to a quality database of the PiWeb server
	/// </summary>
	public class DatabaseAccessSettings
	{
		/// <summary>
		/// These two keys form the JSON path ImportConfigurations.Password that the read, update
		/// and create methods all share.
		/// </summary>
		private const string ImportConfigurationName = "ImportConfigurations";
		private const string PasswordName = "Password";

		private readonly DatabaseConnection _Connection;
		private readonly LevelMessageBuffer _Logger;

		/// <summary>
		/// The filename of the access settings file
		/// </summary>
		public const string Filename = "access.settings";

		private readonly ConfigurationStorage _Storage;
		private string _ConfigurationPassword;
		private JToken _SettingsJsonTree;

		/// <summary>
		/// Initializes the <see cref="DatabaseAccessSettings"/>
		/// </summary>
		/// <param name="connection">the connection</param>
		/// <param name="qualityDatabaseFactory">the quality database factory</param>
		/// <param name="logger">the logger</param>
		public DatabaseAccessSettings(DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory, LevelMessageBuffer logger)
		{
			_Connection = connection;
			_Logger = logger;

			var upgradeHandler = new NullUpgradeHandler();
			var customApiLocation = new RawDataConfigurationLocation(
				new ConnectionBasedRawDataServiceRestClientFactory(connection, qualityDatabaseFactory, LoginRequestHandlerFactory.CreateWithoutContext()),
				Filename,
				new TextJsonStreamConverter(null));
			var storage = new ConfigurationStorage(upgradeHandler, null);
			storage.AddLocation(customApiLocation);

			// _Storage must be assigned before LoadAccessSettingsTree runs, because that method
			// reads the field. The password is taken from the loaded tree, so these steps must
			// stay in this order.
			_Storage = storage;
			_SettingsJsonTree = LoadAccessSettingsTree();
			_ConfigurationPassword = TryExtractPasswordFromTree(_SettingsJsonTree);
		}
		/// <summary>
		/// Gets or sets the configuration password
		/// </summary>
		public string ConfigurationPassword
		{
			get => _ConfigurationPassword;
			set
			{
				// A null value changes nothing: the password, the tree and the stored file stay as
				// they were. An empty string is not null, so it is processed and written.
				if (value == null)
					return;

				// The getter returns this processed value, not the text that was assigned.
				_ConfigurationPassword = StringHashTools.HashPassword(value);
				_SettingsJsonTree = UpdatePasswordSettingsJsonTree(_ConfigurationPassword, _SettingsJsonTree);
				// A failed save is only logged, so the in-memory tree and password can then differ
				// from what is stored.
				WriteAccessSettingsTree(_SettingsJsonTree);
			}
		}

		/// <summary>
		/// Gets a flag indicating whether the access settings exist
		/// </summary>
		public bool AccessSettingsFileExists => _SettingsJsonTree != null;

		/// <summary>
		/// Gets the connection name
		/// </summary>
		public string ConnectionName => _Connection.Name;

		private JToken LoadAccessSettingsTree()
		{
			try
			{
				return _Storage.LoadConfigurationTree(_Logger);
			}
			catch (ConfigException exception)
			{
				// Only ConfigException is caught and logged, giving a null tree; other exceptions
				// reach the constructor.
				MessageLogHelper.LogMessageException(_Logger, exception);
			}

			return null;
		}

		private static string TryExtractPasswordFromTree(JToken settingsJsonTree)
		{
			// Each missing or mistyped step yields an empty string: a null tree, a non-object
			// root, a missing or non-object ImportConfigurations, a missing Password, or a
			// non-string Password (a number 5 gives "").
			if (!(settingsJsonTree is JObject settingsJsonObject))
				return "";

			if (!(settingsJsonObject.SelectToken(ImportConfigurationName) is JObject importConfigurations))
				return "";

			if (importConfigurations.SelectToken(PasswordName) is JValue value)
				return value.Value as string ?? "";

			return "";
		}

		private static JToken UpdatePasswordSettingsJsonTree(string newPassword, JToken oldTree)
		{
			// The old tree is kept and only Password is replaced in place when
			// ImportConfigurations is an object whose Password is a JValue. Otherwise a fresh
			// document is built, which drops everything else in the old tree.
			var oldImportConfiguration = (oldTree as JObject)?.SelectToken(ImportConfigurationName) as JObject;
			if (oldImportConfiguration == null)
				return CreateNewJsonAccessSettings(newPassword);

			if (!(oldImportConfiguration.SelectToken(PasswordName) is JValue))
				return CreateNewJsonAccessSettings(newPassword);

			oldImportConfiguration[PasswordName] = new JValue(newPassword);
			return oldTree;
		}

		private static JToken CreateNewJsonAccessSettings(string password)
		{
			// Builds
			// {"General":{"FormatVersion":"1.0"},"ImportConfigurations":{"Password":password}}.
			var result = new JObject();

			var general = new JObject();
			result["General"] = general;
			general["FormatVersion"] = new JValue("1.0");

			var importConfig = new JObject();
			result[ImportConfigurationName] = importConfig;
			importConfig[PasswordName] = new JValue(password);

			return result;
		}

		private void WriteAccessSettingsTree(JToken settingsJsonTree)
		{
			if (settingsJsonTree == null)
				return;
			try
			{
				_Storage.SaveConfigurationTree(settingsJsonTree);
			}
			catch (ConfigException exception)
			{
				MessageLogHelper.LogMessageException(_Logger, exception);
			}
		}
	}
}
