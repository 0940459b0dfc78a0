/*
 * A name comes from a fixed value or from a header row cell; it is serialized to JSON by member
 * name.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[JsonConverter(typeof(StringEnumConverter))]
	public enum NameType
	{
		FixedValue,
		HeaderRowCellContent
	}
}
