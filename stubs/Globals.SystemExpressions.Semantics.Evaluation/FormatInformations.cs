// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation): the culture used to read and write values.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation {
	/// <summary>
	/// The format provider for parsing texts into numbers and dates, and the one for writing values as text
	/// (the same one unless given).
	/// </summary>
	public class FormatInformations {
		public FormatInformations( IFormatProvider formatProvider, IFormatProvider outputFormatProvider = null ) {
			FormatProvider = formatProvider ?? CultureInfo.CurrentCulture;
			OutputFormatProvider = outputFormatProvider ?? FormatProvider;
		}

		public IFormatProvider FormatProvider { get; }

		public IFormatProvider OutputFormatProvider { get; }
	}
}
