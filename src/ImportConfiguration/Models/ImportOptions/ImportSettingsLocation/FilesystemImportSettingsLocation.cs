using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

/// <summary>
///   An implementation for a location on the file system.
/// </summary>
public class FileSystemImportSettingsLocation : IImportSettingsLocation
{
	/// <summary>
	///   Initializes a new instance of the <see cref="FileSystemImportSettingsLocation" /> class.
	/// </summary>
	/// <param name="path">The location of the configuration.</param>
	public FileSystemImportSettingsLocation(string path)
	{
		if (path == null)
			throw new ArgumentNullException("path");

		// The type is fixed for this class; only the path differs between instances.
		_Type = EnumImportSettingsLocationType.Filesystem;
		_Path = path;
	}

	/// <summary>
	///   Gets a description for the configuration location.
	/// </summary>
	public string GetLocationDescription()
	{
		return ResourceHelper.Get<Resources>("FileSystemCaption");
	}

	/// <summary>
	///   Gets a description for the configuration location file.
	/// </summary>
	public string GetLocationFileDescription()
	{
		// A relative path is resolved against the current working directory each time, so the
		// result can change if the directory changes.
		return System.IO.Path.GetFullPath(_Path);
	}

	/// <summary>
	///   Gets a description for the file content (for the upload log).
	/// </summary>
	/// <returns>A description for the file content (for the upload log).</returns>
	public string GetUploadLogDescr()
	{
		// Unlike the default locations, the upload log names the resolved full file path.
		return ResourceHelper.Format<Resources>("CustomParserOptions", System.IO.Path.GetFullPath(_Path));
	}

	/// <summary>
	///   Gets an invariant description for the file content (for the upload log).
	/// </summary>
	/// <returns>An invariant description for the file content (for the upload log).</returns>
	public string GetUploadLogDescrInv()
	{
		return ResourceHelper.FormatInvariant<Resources>("CustomParserOptions", System.IO.Path.GetFullPath(_Path));
	}

	/// <summary>
	///   Gets the settings source type.
	/// </summary>
	/// <returns>The settings source type.</returns>
	public EnumImportSettingsLocationType GetLocationType()
	{
		return _Type;
	}

	private readonly string _Path;
	private readonly EnumImportSettingsLocationType _Type;
}
