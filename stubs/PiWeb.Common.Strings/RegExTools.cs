// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): wildcard patterns ('*', '?') as regular expressions.
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	public static class RegExTools {
		/// <summary>
		/// A regex that matches the whole text against the wildcard pattern: '*' any run of
		/// characters, '?' one character, everything else literally.
		/// </summary>
		public static Regex WildcardToRegex(string pattern, bool ignoreCase) {
			var options = RegexOptions.CultureInvariant | RegexOptions.Singleline;
			if (ignoreCase)
				options |= RegexOptions.IgnoreCase;
			return new Regex(ToPattern(pattern, ".*", ".", true), options);
		}

		/// <summary>
		/// Like <see cref="WildcardToRegex"/>, but every wildcard becomes a capture group, so a
		/// replacement made by <see cref="WildcardToReplacementPattern"/> can reuse what it matched.
		/// </summary>
		/// <param name="wholeText">Whether the pattern must match the whole text.</param>
		public static string ExtendedWildcardToRegexPattern(string pattern, bool wholeText) {
			return ToPattern(pattern, "(.*)", "(.)", wholeText);
		}

		/// <summary>
		/// A regex replacement in which the n-th wildcard ('*' or '?') stands for what the n-th
		/// wildcard of the search pattern matched ("$1", "$2", …); everything else is literal.
		/// </summary>
		public static string WildcardToReplacementPattern(string replacement) {
			var result = new StringBuilder();
			var group = 0;
			foreach (var c in replacement ?? string.Empty) {
				if (c == '*' || c == '?')
					result.Append("${").Append(++group).Append('}');
				else if (c == '$')
					result.Append("$$");
				else
					result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>True when the replacement refers to no more groups than the pattern has.</summary>
		public static bool WildcardCountValid(string regexPattern, string replacementPattern) {
			var groupCount = new Regex(regexPattern).GetGroupNumbers().Length - 1;
			var referenced = 0;
			foreach (Match match in Regex.Matches(replacementPattern ?? string.Empty, @"(?<!\$)\$\{(\d+)\}"))
				referenced = System.Math.Max(referenced, int.Parse(match.Groups[1].Value));
			return referenced <= groupCount;
		}

		private static string ToPattern(string wildcard, string star, string question, bool wholeText) {
			var result = new StringBuilder();
			if (wholeText)
				result.Append('^');
			foreach (var c in wildcard ?? string.Empty) {
				if (c == '*')
					result.Append(star);
				else if (c == '?')
					result.Append(question);
				else
					result.Append(Regex.Escape(c.ToString()));
			}
			if (wholeText)
				result.Append('$');
			return result.ToString();
		}
	}
}
