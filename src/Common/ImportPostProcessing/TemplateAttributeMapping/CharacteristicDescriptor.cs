namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Keys of the characteristic attributes the default mappings fill (the same keys the other
	/// parsers' default mappings use).
	/// </summary>
	public static class CharacteristicDescriptor
	{
		public const ushort PointId = 2003;
		public const ushort MeasStrategy = 2342;
		public const ushort Sensor = 2344;
		public const ushort PositionX = 2543;
		public const ushort PositionY = 2544;
		public const ushort PositionZ = 2545;
		public const ushort Length = 2547;
		public const ushort Width = 2548;
		public const ushort Diameter = 2549;
	}
}
