/*
 * Data separator choices, shown through LocalizableEnumConverter; Others stands beside the four
 * named separators Semicolon, Comma, Tab and Space.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ConstantCsvSeparator
	{
		Semicolon,
		Comma,
		Tab,
		Space,
		Others
	}
}
