namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Version6.CsvCmm
{
	/// <summary>
	/// Names of the attribute templates the CMM CSV (Metrolog) parser writes, for use in mapping
	/// expressions. Column values are named <see cref="Column"/> plus the one-based column number,
	/// e.g. "Column5" (see <see cref="MetrologDataIndex"/>).
	/// </summary>
	public static class SystemVariables
	{
		public const string Column = "Column";
		public const string CreationTime = "CreationTime";
		public const string XPosition = "XPosition";
		public const string YPosition = "YPosition";
		public const string ZPosition = "ZPosition";
		public const string Diameter = "Diameter";
		public const string Length = "Length";
		public const string Width = "Width";
		public const string Direction = "Direction";
	}
}
