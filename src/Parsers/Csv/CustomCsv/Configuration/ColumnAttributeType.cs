/*
 * Entity level that a column's attribute belongs to. StringEnumConverter writes member names to
 * JSON, so renaming a member breaks reading saved configurations, while reordering does not.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ColumnAttributeType
	{
		PartAttribute,
		CharacteristicAttribute,
		MeasurementAttribute,
		MeasuredValueAttribute
	}
}
