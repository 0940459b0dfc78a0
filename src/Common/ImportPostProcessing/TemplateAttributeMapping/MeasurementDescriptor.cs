namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Keys of the measurement attributes the default mappings fill (the same keys the other
	/// parsers' default mappings use).
	/// </summary>
	public static class MeasurementDescriptor
	{
		public const ushort MeasurementTime = 4;
		public const ushort PartNumber = 6;
		public const ushort InspectionPlanName = 32;
		public const ushort WorkorderNumber = 53;
	}
}
