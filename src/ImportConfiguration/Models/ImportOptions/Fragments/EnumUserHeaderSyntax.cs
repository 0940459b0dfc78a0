/*
 * Syntax choices for user headers: None, which is explicitly zero and so the default, or an equal
 * sign, colon, whitespace or multiple whitespace.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum EnumUserHeaderSyntax
	{
		None = 0,
		EqualSign,
		Colon,
		Whitespace,
		MultiWhitespace
	}
}
