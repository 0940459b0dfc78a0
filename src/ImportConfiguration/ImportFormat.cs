namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration
{
	/// <summary>
	/// Format identifiers of older import options (the value of their "ImportFormat" entry) that
	/// the migration steps compare by name; today's formats are the registered
	/// AbstractImportFormat classes.
	/// </summary>
	public enum ImportFormat
	{
		Dmo,
		HolosEvlelix,
		Ipn,
		LegacyCsv,
		LegacyPtx,
		LegacyQdb,
		LegacyServiceImport,
		Prf,
		Script,
		StatSvn
	}
}
