// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): the group a variable is listed in.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	public class SystemVarCategory {
		public SystemVarCategory( string name, string title ) {
			Name = name;
			Title = title;
		}

		public string Name { get; }

		public string Title { get; }
	}
}
