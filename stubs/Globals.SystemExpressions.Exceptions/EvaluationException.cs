// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions): a failure while evaluating a valid expression.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions {
	/// <summary>
	/// A well-formed expression whose evaluation failed for the data at hand (e.g. a text that is no date).
	/// </summary>
	public class EvaluationException : LanguageException {
		public EvaluationException( string message ) : base( message ) {
		}

		public EvaluationException( string message, Exception innerException ) : base( message, innerException ) {
		}
	}
}
