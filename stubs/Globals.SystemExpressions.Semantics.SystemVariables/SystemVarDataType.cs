// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): the data types of values.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	public enum SystemVarDataType {
		String,
		Integer,
		DateTime,
		Double
	}
}
