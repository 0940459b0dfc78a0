// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation): what a variable sees when it is evaluated.
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation {
	/// <summary>
	/// The caller's user data, the variables and the format of one evaluation.
	/// </summary>
	public class CallingContext {
		public CallingContext( object userData, ISystemVarCollection variables, FormatInformations formatInformations ) {
			UserData = userData;
			Variables = variables;
			FormatInformations = formatInformations;
		}

		public object UserData { get; }

		public ISystemVarCollection Variables { get; }

		public FormatInformations FormatInformations { get; }
	}
}
