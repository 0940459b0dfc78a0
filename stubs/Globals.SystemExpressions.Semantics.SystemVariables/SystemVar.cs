// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): a named variable or function of an expression.
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// A variable (no parameters) or function an expression refers to by its name.
	/// </summary>
	public abstract class SystemVar {
		protected SystemVar( string name, SystemVarCategory category, string title ) {
			Name = name;
			Category = category;
			Title = title;
		}

		public string Name { get; }

		public SystemVarCategory Category { get; }

		public string Title { get; }

		/// <summary>
		/// The number of parameters the variable takes.
		/// </summary>
		public virtual int ParameterCount => 0;

		/// <summary>
		/// Gets the value for the given (already evaluated) parameters.
		/// </summary>
		public abstract object GetValue( CallingContext context, object[] parameters );
	}
}
