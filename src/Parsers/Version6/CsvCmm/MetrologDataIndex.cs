namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Version6.CsvCmm
{
	/// <summary>
	/// One-based numbers of the data table columns of a Metrolog file ("Feat. Type", "Feat. Name",
	/// "Value", "Actual", "Nominal", "Dev.", "Tol-", "Tol+", ...), appended to
	/// <see cref="SystemVariables.Column"/> to name a column value.
	/// </summary>
	public static class MetrologDataIndex
	{
		public const int PointId = 2;
		public const int MeasuredValue = 4;
		public const int NominalValue = 5;
		public const int LowerAllowance = 7;
		public const int UpperAllowance = 8;
	}
}
