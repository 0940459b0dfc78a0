namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Keys of the feature characteristic attributes the default mappings fill (the same keys the
	/// other parsers' default mappings use).
	/// </summary>
	public static class FeatureCharacteristicDescriptor
	{
		public const ushort Direction = 2004;
		public const ushort NominalValue = 2100;
		public const ushort QdbId = 2101;
		public const ushort LowerTolerance = 2110;
		public const ushort UpperTolerance = 2111;
		public const ushort LowerToleranceProp = 2112;
		public const ushort UpperToleranceProp = 2113;
		public const ushort Indeterminate = 2114;
		public const ushort UpperIndeterminate = 2115;
	}
}
