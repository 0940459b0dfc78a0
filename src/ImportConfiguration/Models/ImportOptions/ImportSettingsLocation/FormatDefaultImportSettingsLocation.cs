using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

/// <summary>
///   An implementation for location of the default configuration.
/// </summary>
public class FormatDefaultImportSettingsLocation : IImportSettingsLocation
{
	/// <summary>
	///   Gets a description for the configuration location.
	/// </summary>
	public string GetLocationDescription()
	{
		return ResourceHelper.Get<Resources>("FormatDefaultCaption");
	}

	/// <summary>
	///   Gets a description for the configuration location file.
	/// </summary>
	public string GetLocationFileDescription()
	{
		// The angle brackets set the built-in defaults apart from a real file path in a
		// file-description field.
		return "<" + ResourceHelper.Get<Resources>("FormatDefaultCaption") + ">";
	}

	/// <summary>
	///   Gets a description for the file content (for the upload log).
	/// </summary>
	/// <returns>A description for the file content (for the upload log).</returns>
	public string GetUploadLogDescr()
	{
		// Shares the system-default upload-log text with DefaultImportSettingsLocation, so the two
		// cannot be told apart in the upload log.
		return ResourceHelper.Get<Resources>("SystemDefaultParserOptions");
	}

	/// <summary>
	///   Gets an invariant description for the file content (for the upload log).
	/// </summary>
	/// <returns>An invariant description for the file content (for the upload log).</returns>
	public string GetUploadLogDescrInv()
	{
		return ResourceHelper.GetInvariant<Resources>("SystemDefaultParserOptions");
	}

	/// <summary>
	///   Gets the settings source type.
	/// </summary>
	/// <returns>The settings source type.</returns>
	public EnumImportSettingsLocationType GetLocationType()
	{
		// This class keeps no state, so all instances describe the same location.
		return EnumImportSettingsLocationType.FormatDefault;
	}
}
