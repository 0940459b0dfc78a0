// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): a variable whose failures are reported as evaluation errors.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// A variable computed by a subclass; any failure in the computation becomes an <see cref="EvaluationException"/>
	/// naming the variable.
	/// </summary>
	public abstract class CheckedSystemVar : SystemVar {
		protected CheckedSystemVar( string name, SystemVarCategory category, string title ) : base( name, category, title ) {
		}

		public override object GetValue( CallingContext context, object[] parameters ) {
			try {
				return ComputeValue( context, parameters );
			}
			catch( LanguageException ) {
				throw;
			}
			catch( Exception e ) {
				throw new EvaluationException( "Cannot evaluate '" + Name + "': " + e.Message, e );
			}
		}

		protected abstract object ComputeValue( CallingContext context, object[] parameters );
	}
}
