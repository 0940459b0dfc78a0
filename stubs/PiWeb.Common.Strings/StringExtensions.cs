// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): parsing and pattern extensions on strings.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	public static class StringExtensions {
		/// <summary>The integer the text holds (invariant culture), or <paramref name="defaultValue"/>.</summary>
		public static int ParseInt(this string text, int defaultValue = 0) {
			return int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
		}

		/// <summary>The number the text holds (invariant culture), or <paramref name="defaultValue"/>.</summary>
		public static double ParseDouble(this string text, double defaultValue = 0) {
			return double.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
		}

		/// <summary>The text without <paramref name="prefix"/> at its start (compared as <paramref name="comparison"/> says).</summary>
		public static string TrimStart(this string text, string prefix, StringComparison comparison) {
			return text.StartsWith(prefix, comparison) ? text.Substring(prefix.Length) : text;
		}

		/// <summary>See <see cref="RegExTools.WildcardToRegex"/>.</summary>
		public static Regex WildcardToRegex(this string pattern, bool ignoreCase) => RegExTools.WildcardToRegex(pattern, ignoreCase);
	}
}
