namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Version4
{
	/// <summary>
	/// Names of the attribute templates the legacy HGV XML parser writes (the element names of the
	/// file's HEADER and MEASDATA sections), for use in mapping expressions.
	/// </summary>
	public static class SystemVariables
	{
		public const string PartNumber = "PRODNUM1";
		public const string OrderId = "BLDLEV";
		public const string InspectionPlanName = "MODEL";
		public const string MeasuredValue = "ACT";
		public const string DesiredValue = "NOM";
		public const string MaximumNegativeTolerance = "LS";
		public const string MaximumPositiveTolerance = "US";
		public const string LowerIndeterminate = "LR";
		public const string UpperIndeterminate = "UR";
		public const string Sensor = "SENSORNAME";
		public const string MeasStrategy = "MEASSTRATEGY";
	}
}
