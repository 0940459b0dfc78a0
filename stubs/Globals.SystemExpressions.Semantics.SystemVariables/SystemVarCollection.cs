// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): a plain list of variables.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	public class SystemVarCollection : ISystemVarCollection {
		private readonly List<SystemVar> _Variables = new List<SystemVar>();

		public IEnumerable<SystemVar> DefaultVariables => _Variables;

		public void Add( SystemVar variable ) {
			_Variables.Add( variable );
		}

		public IList<SystemVar> GetVariables( string name ) {
			return _Variables.Where( v => v.Name == name ).ToList();
		}

		public SystemVar GetAnyVariable( string name ) {
			return _Variables.FirstOrDefault( v => v.Name == name );
		}

		public SystemVar GetVariable( string name, int paramCount ) {
			return _Variables.FirstOrDefault( v => v.Name == name && v.ParameterCount == paramCount );
		}

		public IEnumerator<SystemVar> GetEnumerator() {
			return _Variables.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
