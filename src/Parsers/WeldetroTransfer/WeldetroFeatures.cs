namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer
{
	/// <summary>
	/// Attribute keys the Weldetro transfer parser's default mapping fills.
	/// </summary>
	public enum WeldetroFeatures : ushort
	{
		MeasurementNumber = 6,
		DataSetName3 = 2120,
		DataSetName4 = 2121
	}
}
