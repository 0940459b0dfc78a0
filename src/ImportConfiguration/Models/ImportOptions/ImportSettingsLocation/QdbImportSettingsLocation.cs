using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

/// <summary>
///   An implementation for a location on a QDB.
/// </summary>
public class QdbImportSettingsLocation : IImportSettingsLocation
{
	/// <summary>
	///   Initializes a new instance of the <see cref="QdbImportSettingsLocation" /> class.
	/// </summary>
	/// <param name="partPath">The path of the part in which the configuration is stored.</param>
	/// <param name="filename">The name of the configuration file.</param>
	public QdbImportSettingsLocation(PathInformation partPath, string filename)
	{
		if (partPath == null)
			throw new ArgumentNullException("partPath");
		if (filename == null)
			throw new ArgumentNullException("filename");

		PartPath = partPath;
		Filename = filename;
	}

	/// <summary>
	///   Gets the settings source type.
	/// </summary>
	/// <returns>The settings source type.</returns>
	public EnumImportSettingsLocationType GetLocationType()
	{
		return EnumImportSettingsLocationType.Qdb;
	}

	/// <summary>
	///   Gets a description for the configuration location.
	/// </summary>
	public string GetLocationDescription()
	{
		var partPathStr = PartPath.ToString();
		var locationCaption = ResourceHelper.Get<Resources>("QdbCaption");
		return $"{locationCaption} [{partPathStr}]";
	}

	/// <summary>
	///   Gets a description for the configuration location file.
	/// </summary>
	public string GetLocationFileDescription()
	{
		var partPathStr = PartPath.ToString();
		// Combines the file name and the part path through the LocationString format resource.
		return ResourceHelper.Format<Resources>("LocationString", Filename, partPathStr);
	}

	/// <summary>
	///   Gets a description for the file content (for the upload log).
	/// </summary>
	/// <returns>A description for the file content (for the upload log).</returns>
	public string GetUploadLogDescr()
	{
		// The root part gets its own text without a path; every other part has its path formatted
		// into the message.
		if (!PartPath.IsRoot)
			return ResourceHelper.Format<Resources>("PartParserOptions", PartPath);
		return ResourceHelper.Get<Resources>("RootPartParserOptions");
	}

	/// <summary>
	///   Gets an invariant description for the file content (for the upload log).
	/// </summary>
	/// <returns>An invariant description for the file content (for the upload log).</returns>
	public string GetUploadLogDescrInv()
	{
		if (!PartPath.IsRoot)
			return ResourceHelper.FormatInvariant<Resources>("PartParserOptions", PartPath);
		return ResourceHelper.GetInvariant<Resources>("RootPartParserOptions");
	}

	/// <summary>
	///   Gets the name of the file containing the configuration.
	/// </summary>
	public string Filename { get; private set; }

	/// <summary>
	///   Gets the PartPath of the part containing the configuration.
	/// </summary>
	public PathInformation PartPath { get; private set; }
}
