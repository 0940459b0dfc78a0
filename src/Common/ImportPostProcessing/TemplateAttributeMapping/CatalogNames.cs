using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// The entity roles a mapping entry can target (its <see cref="MappingEntry.TargetTag"/>).
	/// </summary>
	public static class CatalogNames
	{
		public const string Measurement = StandardEntityRoles.Measurement;
		public const string MeasurementValue = StandardEntityRoles.MeasurementValue;
		public const string Characteristic = StandardEntityRoles.Characteristic;
		public const string FeatureCharacteristic = StandardEntityRoles.FeatureCharacteristic;
	}
}
