namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Keys of the measured value attributes the default mappings fill.
	/// </summary>
	public static class MeasurementValueDescriptor
	{
		public const ushort MeasuredValue = 1;
	}
}
