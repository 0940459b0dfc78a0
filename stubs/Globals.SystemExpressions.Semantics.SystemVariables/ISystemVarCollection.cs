// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): the variables an expression can refer to.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	public interface ISystemVarCollection : IEnumerable<SystemVar> {
		/// <summary>
		/// The variables offered by default (e.g. for choosing in an editor).
		/// </summary>
		IEnumerable<SystemVar> DefaultVariables { get; }

		/// <summary>
		/// All variables with the name, whatever their parameter count.
		/// </summary>
		IList<SystemVar> GetVariables( string name );

		/// <summary>
		/// Any variable with the name, or null.
		/// </summary>
		SystemVar GetAnyVariable( string name );

		/// <summary>
		/// The variable with the name that takes <paramref name="paramCount"/> parameters, or null.
		/// </summary>
		SystemVar GetVariable( string name, int paramCount );
	}
}
