/*
 * Header separator choices, shown through LocalizableEnumConverter; unlike the data separator
 * list, this one offers Colon and names its catch-all Other.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ConstantHeaderCsvSeparator
	{
		Colon,
		Tab,
		Space,
		Other
	}
}
