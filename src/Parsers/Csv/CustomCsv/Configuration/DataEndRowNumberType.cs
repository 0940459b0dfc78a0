/*
 * Data ends at the last row or at a custom row; LastRow is zero, so an unset field reads as
 * LastRow.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DataEndRowNumberType
	{
		LastRow,
		CustomRow
	}
}
