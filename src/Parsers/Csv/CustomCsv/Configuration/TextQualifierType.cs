/*
 * Text qualifier for fields: none, the quotation mark, or the single quotation mark.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum TextQualifierType
	{
		None,
		QuotationMark,
		SingleQuotationMark
	}
}
