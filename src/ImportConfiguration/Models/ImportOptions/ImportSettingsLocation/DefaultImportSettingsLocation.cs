using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

/// <summary>
///   An implementation for default location of the configuration.
/// </summary>
public class DefaultImportSettingsLocation : IImportSettingsLocation
{
	private readonly string _FileName;
	private readonly EnumImportSettingsLocationType _Type;

	/// <summary>
	/// Translates the settings-directory kind to the location type reported to callers; only these
	/// three directory kinds are accepted.
	/// </summary>
	private readonly Dictionary<EnumSettingDirs, EnumImportSettingsLocationType> _ImportSettingsSourceMap =
			new Dictionary<EnumSettingDirs, EnumImportSettingsLocationType>
			{
					{ EnumSettingDirs.UserDefault, EnumImportSettingsLocationType.UserDefault },
					{ EnumSettingDirs.SystemDefault, EnumImportSettingsLocationType.SystemDefault },
					{ EnumSettingDirs.DistributedDefault , EnumImportSettingsLocationType.DistributedDefault }
			};

	/// <summary>
	///   Initializes a new instance of the <see cref="DefaultImportSettingsLocation" /> class.
	/// </summary>
	/// <param name="type">The default location type.</param>
	/// <param name="fileName">The name of the configuration file.</param>
	public DefaultImportSettingsLocation(EnumSettingDirs type, string fileName)
	{
		if (fileName == null)
			throw new System.ArgumentNullException("fileName");

		// A directory kind not in the map makes the indexer throw KeyNotFoundException, so
		// construction fails before any description is requested.
		_Type = _ImportSettingsSourceMap[type];
		_FileName = fileName;
	}

	/// <summary>
	///   Gets a description for the configuration location.
	/// </summary>
	public string GetLocationDescription()
	{
		switch (_Type)
		{
			case EnumImportSettingsLocationType.DistributedDefault:
				return ResourceHelper.Get<Resources>("DistributedDefaultCaption");
			case EnumImportSettingsLocationType.SystemDefault:
				return ResourceHelper.Get<Resources>("SystemDefaultCaption");
			case EnumImportSettingsLocationType.UserDefault:
				return ResourceHelper.Get<Resources>("UserDefaultCaption");
			default:
				// Unreachable while the map holds only the three types handled above; extending
				// the map requires a matching case here.
				throw new System.ArgumentException($"Unsupported location type: {_Type}");
		}
	}

	/// <summary>
	///   Gets a description for the configuration location file.
	/// </summary>
	public string GetLocationFileDescription()
	{
		// GetFullPath resolves a relative name against the current working directory at call time,
		// not at construction.
		return System.IO.Path.GetFullPath(_FileName);
	}

	/// <summary>
	///   Gets a description for the file content (for the upload log).
	/// </summary>
	/// <returns>A description for the file content (for the upload log).</returns>
	public string GetUploadLogDescr()
	{
		// Every default directory kind is logged with the same system-default text, without the
		// file name.
		return ResourceHelper.Get<Resources>("SystemDefaultParserOptions");
	}

	/// <summary>
	///   Gets an invariant description for the file content (for the upload log).
	/// </summary>
	/// <returns>An invariant description for the file content (for the upload log).</returns>
	public string GetUploadLogDescrInv()
	{
		// The invariant variant is the same text in the invariant culture, for logs that must not
		// depend on the UI language.
		return ResourceHelper.GetInvariant<Resources>("SystemDefaultParserOptions");
	}

	/// <summary>
	///   Gets the settings source type.
	/// </summary>
	/// <returns>The settings source type.</returns>
	public EnumImportSettingsLocationType GetLocationType()
	{
		return _Type;
	}
}
