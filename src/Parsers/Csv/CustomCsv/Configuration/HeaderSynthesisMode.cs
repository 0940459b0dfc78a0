/*
 * How headers are synthesized: not at all, from separate columns, or from one common column split
 * by separator or by regex.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum HeaderSynthesisMode
	{
		None,
		SeparateColumns,
		CommonColumnBySeparator,
		CommonColumnByRegEx
	}
}
