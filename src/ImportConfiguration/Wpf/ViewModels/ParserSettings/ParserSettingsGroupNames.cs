/*
 * Names of the parser settings groups, localized via LocalizableEnumConverter; declaration order
 * sets the underlying values, so reordering changes any stored or compared numbers.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ParserSettingsGroupNames
	{
		General,
		ImportMerging,
		MandatoryFields,
		Mapping,
		AttributeFallbackValues,
		CatalogsOptions,
		PathRules,
		ExternalTools,
		Comment
	}
}
