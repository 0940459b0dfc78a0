// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): two collections, the first one taking precedence.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// Looks variables up in the first collection, then in the second.
	/// </summary>
	public class CompoundSystemVarCollection : ISystemVarCollection {
		private readonly ISystemVarCollection _First;
		private readonly ISystemVarCollection _Second;

		public CompoundSystemVarCollection( ISystemVarCollection first, ISystemVarCollection second ) {
			_First = first;
			_Second = second;
		}

		public IEnumerable<SystemVar> DefaultVariables => _First.DefaultVariables.Concat( _Second.DefaultVariables );

		public IList<SystemVar> GetVariables( string name ) {
			return _First.GetVariables( name ).Concat( _Second.GetVariables( name ) ).ToList();
		}

		public SystemVar GetAnyVariable( string name ) {
			return _First.GetAnyVariable( name ) ?? _Second.GetAnyVariable( name );
		}

		public SystemVar GetVariable( string name, int paramCount ) {
			return _First.GetVariable( name, paramCount ) ?? _Second.GetVariable( name, paramCount );
		}

		public IEnumerator<SystemVar> GetEnumerator() {
			return _First.Concat( _Second ).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
