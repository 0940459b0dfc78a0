// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): splits a text at delimiter characters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	/// <summary>
	/// Enumerates the non-empty parts of the text between any of the delimiter characters.
	/// </summary>
	public class StringTokenizer : IEnumerable<string> {
		private readonly string _Text;
		private readonly char[] _Delimiters;

		public StringTokenizer(string text, string delimiters) {
			_Text = text ?? string.Empty;
			_Delimiters = (delimiters ?? string.Empty).ToCharArray();
		}

		public IEnumerator<string> GetEnumerator() {
			return ((IEnumerable<string>)_Text.Split(_Delimiters, StringSplitOptions.RemoveEmptyEntries)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
