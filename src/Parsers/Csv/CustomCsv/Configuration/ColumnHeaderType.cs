/*
 * Either no column header or one at a custom row number; JSON holds member names, not their
 * numbers.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ColumnHeaderType
	{
		NoColumnHeader,
		CustomRowNumber
	}
}
