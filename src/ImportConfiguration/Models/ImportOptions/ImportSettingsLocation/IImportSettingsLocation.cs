namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation {
	/// <summary>
	/// Describes where import settings are stored, for display and upload logging.
	/// </summary>
	public interface IImportSettingsLocation {
		/// <summary>Returns the description to be shown to the user.</summary>
		string GetLocationDescription();
		/// <summary>
		/// A file-oriented description of the location.
		/// </summary>
		string GetLocationFileDescription();
		EnumImportSettingsLocationType GetLocationType();
		string GetUploadLogDescr();
		/// <summary>
		/// A second form of the upload log description.
		/// </summary>
		string GetUploadLogDescrInv();
	}

}
