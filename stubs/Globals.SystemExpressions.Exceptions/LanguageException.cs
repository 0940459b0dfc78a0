// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions): a syntax error or an unknown name in an expression.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions {
	/// <summary>
	/// An expression that cannot be understood; the message names the place.
	/// </summary>
	public class LanguageException : Exception {
		public LanguageException( string message ) : base( message ) {
		}

		public LanguageException( string message, Exception innerException ) : base( message, innerException ) {
		}
	}
}
