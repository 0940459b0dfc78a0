/*
 * Three field states, empty, false and true, with LocalizableEnumConverter attached as its type
 * converter.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields {

	[TypeConverter(typeof(LocalizableEnumConverter))]

	public enum FieldProperty {
		IsEmpty,
		IsFalse,
		IsTrue
	}
}
