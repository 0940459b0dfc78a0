/*
 * Two separator choices, each with automatic detection as its first and default value: table
 * column separators and header variable separators, both using LocalizableEnumConverter.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments {

	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum TableColumnsSeparators {
		AutomaticDetection,
		Comma,
		Semicolon
	}

	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum HeaderVariablesSeparators {
		AutomaticDetection,
		Colon,
		EqualSign
	}
}
