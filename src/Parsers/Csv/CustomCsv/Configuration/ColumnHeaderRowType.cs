/*
 * Choice between the default header row and a custom one; JSON holds the text Default or Custom,
 * not 0 or 1.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ColumnHeaderRowType
	{
		Default,
		Custom
	}
}
