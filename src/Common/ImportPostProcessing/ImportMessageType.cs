/*
 * The three severities an import message can carry, with LocalizableEnumConverter attached as its
 * type converter.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ImportMessageType {
		Info,
		Warning,
		Error
	}
}
