// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): a variable holding a fixed value.
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	public class SimpleSystemVar : SystemVar {
		private readonly object _Value;

		public SimpleSystemVar( string name, SystemVarDataType dataType, object value ) : base( name, null, name ) {
			DataType = dataType;
			_Value = value;
		}

		public SystemVarDataType DataType { get; }

		public override object GetValue( CallingContext context, object[] parameters ) {
			return _Value;
		}
	}
}
