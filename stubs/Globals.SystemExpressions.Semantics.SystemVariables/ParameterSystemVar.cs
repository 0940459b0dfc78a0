// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): a variable with one parameter, computed by a delegate.
using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// A variable called with one parameter of type <typeparamref name="TParam"/>, giving a <typeparamref name="TResult"/>.
	/// </summary>
	public class ParameterSystemVar<TResult, TParam> : CheckedSystemVar {
		private readonly Func<ParameterSystemVar<TResult, TParam>, CallingContext, TParam, TResult> _Compute;

		public ParameterSystemVar( string name, string parameterTitle, Func<ParameterSystemVar<TResult, TParam>, CallingContext, TParam, TResult> compute ) : base( name, null, name ) {
			ParameterTitle = parameterTitle;
			_Compute = compute;
		}

		public string ParameterTitle { get; }

		public override int ParameterCount => 1;

		protected override object ComputeValue( CallingContext context, object[] parameters ) {
			var provider = context?.FormatInformations?.FormatProvider ?? CultureInfo.CurrentCulture;
			var parameter = parameters[0] is TParam p ? p : (TParam)Convert.ChangeType( parameters[0], typeof( TParam ), provider );
			return _Compute( this, context, parameter );
		}
	}
}
