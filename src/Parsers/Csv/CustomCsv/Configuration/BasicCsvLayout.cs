/*
 * Basic row layout: each row holds a whole measurement, or only one measured value.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum BasicCsvLayout
	{
		OneMeasurementPerRow,
		OneMeasuredValuePerRow
	}
}
