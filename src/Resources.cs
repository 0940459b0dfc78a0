/*
 * Exposes localized texts as static properties, each reading the string for its key through
 * ResourceHelper.Get<Resources>. The lookup runs on every property access, because the properties
 * compute their value each time they are read and hold no cached value. The key strings must match
 * the entries in the resource source that ResourceHelper reads.
 */
using log4net;


using Zenlelio.WELVIREL.PiWeb.Common.Localization;

#pragma warning disable 1591

namespace Zenlelio.WELVIREL.Qdb.Import {
	/// <summary>
	/// The project's texts; the properties name the keys the code reads.
	/// </summary>
	public class Resources {
		public Resources() {
		}

		public static string EditImportSettings => ResourceHelper.Get<Resources>("EditImportSettings");
		public static string OpenParserOptions_Caption => ResourceHelper.Get<Resources>("OpenParserOptions_Caption");
		public static string OpenParserOptionsFailed_Caption => ResourceHelper.Get<Resources>("OpenParserOptionsFailed_Caption");
		public static string OpenParserOptionsFailed_Message => ResourceHelper.Get<Resources>("OpenParserOptionsFailed_Message");
		public static string ParserOptions => ResourceHelper.Get<Resources>("ParserOptions");
		public static string SaveParserOptions_Caption => ResourceHelper.Get<Resources>("SaveParserOptions_Caption");
		public static string SaveParserOptionsSuccess_Message => ResourceHelper.Get<Resources>("SaveParserOptionsSuccess_Message");
		public static string WriteParserOptionsError_Message => ResourceHelper.Get<Resources>("WriteParserOptionsError_Message");
	}
}
