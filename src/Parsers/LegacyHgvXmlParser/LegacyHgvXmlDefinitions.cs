/*
 * Element and attribute names of the LegacyHgvXml format, all upper case except lextype. As public
 * const values, they are copied into referencing code at compile time, so changing one requires
 * recompiling those callers.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser
{
	public static class LegacyHgvXmlDefinitions
	{
		public const string Measurements = "MEASUREMENTS";
		public const string Measurement = "MEASUREMENT";
		public const string Header = "HEADER";
		public const string MeasDate = "MEASDATE";
		public const string MeasTime = "MEASTIME";
		public const string Prodnum1 = "PRODNUM1";
		public const string Model = "MODEL";
		public const string BuildLevel = "BLDLEV";
		public const string MeasData = "MEASDATA";
		public const string FeatureName = "FEATURENAME";
		public const string SensorName = "SENSORNAME";
		public const string MeasStatus = "MEASSTATUS";
		public const string MeasStrategy = "MEASSTRATEGY";
		/// <summary>
		/// Short value names: NOM, DEV and ACT, for the nominal, deviation and actual values.
		/// </summary>
		public const string NominalValue = "NOM";
		public const string DeviationValue = "DEV";
		public const string ActualValue = "ACT";
		/// <summary>
		/// Limit names: US and LS for the specification limits, UR and LR for the control limits.
		/// </summary>
		public const string UpperSpecificationLimit = "US";
		public const string LowerSpecificationLimit = "LS";
		public const string UpperControlLimit = "UR";
		public const string LowerControlLimit = "LR";
		/// <summary>
		/// The only lower-case entry, named as an attribute rather than an element.
		/// </summary>
		public const string LexTypeAttribute = "lextype";
		/// <summary>
		/// Coordinate names X, Y and Z.
		/// </summary>
		public const string X = "X";
		public const string Y = "Y";
		public const string Z = "Z";
	}
}
