// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions): parses and evaluates texts with $Name and ${ … } parts.
using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions {
	/// <summary>
	/// Evaluates a text in which "$Name" and "${ expression }" parts are replaced by their values; a text that is
	/// just one such part gives the value itself. See <see cref="ExpressionParser"/> for the syntax.
	/// </summary>
	public class SystemExpressionEngine {
		[ThreadStatic]
		private static SystemExpressionEngine _ThreadInstance;

		/// <summary>
		/// The engine of the current thread.
		/// </summary>
		public static SystemExpressionEngine ThreadInstance => _ThreadInstance ?? ( _ThreadInstance = new SystemExpressionEngine() );

		/// <summary>
		/// True if the text is well-formed (names are not looked up).
		/// </summary>
		public bool CheckSyntax( string text ) {
			try {
				ExpressionParser.Parse( text ?? string.Empty );
				return true;
			}
			catch( LanguageException ) {
				return false;
			}
		}

		/// <summary>
		/// Parses the text and evaluates it with the variables; <paramref name="userData"/> is handed to the
		/// variables in their <see cref="CallingContext"/>. Throws <see cref="LanguageException"/> for a malformed
		/// text or an unknown name, <see cref="EvaluationException"/> when a value can't be computed.
		/// </summary>
		public object ParseAndEval( ISystemVarCollection vars, object userData, string text, FormatInformations formatInformations = null ) {
			if( text == null ) {
				return null;
			}

			var expression = ExpressionParser.Parse( text );
			return expression.Eval( new CallingContext( userData, vars, formatInformations ?? new FormatInformations( CultureInfo.CurrentCulture ) ) );
		}
	}
}
