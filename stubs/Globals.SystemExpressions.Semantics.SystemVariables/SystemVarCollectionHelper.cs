// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): the standard functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// Builds the standard collection: the functions the import's expressions use. It goes first in a compound
	/// collection, so that e.g. DateTime(x) is this function and not a template named "DateTime".
	/// </summary>
	public static class SystemVarCollectionHelper {
		private static readonly SystemVarCategory _Functions = new SystemVarCategory( "Functions", "Standard functions" );

		private static readonly SystemVar[] _StandardVariables = {
			// Combine(date, time): the day of the first value at the time of day of the second.
			new FunctionVar( "Combine", 2, ( c, p ) => p[ 0 ] == null || p[ 1 ] == null ? (object)null : ToDateTime( c, p[ 0 ] ).Date + ToDateTime( c, p[ 1 ] ).TimeOfDay ),
			new FunctionVar( "DateTime", 1, ( c, p ) => p[ 0 ] == null ? (object)null : ToDateTime( c, p[ 0 ] ) ),
			// Substring(text, start, length), cut to the text's length.
			new FunctionVar( "Substring", 3, ( c, p ) => {
				var text = ToText( c, p[ 0 ] );
				if( text == null ) {
					return null;
				}

				var start = Math.Min( Math.Max( ToInt( c, p[ 1 ] ), 0 ), text.Length );
				return text.Substring( start, Math.Min( Math.Max( ToInt( c, p[ 2 ] ), 0 ), text.Length - start ) );
			} ),
			new FunctionVar( "String.Left", 2, ( c, p ) => {
				var text = ToText( c, p[ 0 ] );
				return text?.Substring( 0, Math.Min( Math.Max( ToInt( c, p[ 1 ] ), 0 ), text.Length ) );
			} ),
			// String.Chunk(text, size): the text cut into pieces of size characters (the last may be shorter).
			new FunctionVar( "String.Chunk", 2, ( c, p ) => {
				var text = ToText( c, p[ 0 ] );
				var size = ToInt( c, p[ 1 ] );
				if( size < 1 ) {
					throw new EvaluationException( "String.Chunk needs a size of at least 1" );
				}

				var chunks = new List<object>();
				for( var i = 0; text != null && i < text.Length; i += size ) {
					chunks.Add( text.Substring( i, Math.Min( size, text.Length - i ) ) );
				}

				return chunks;
			} ),
			// List.Intersection(a, b): the items of a that are in b, in the order of a.
			new FunctionVar( "List.Intersection", 2, ( c, p ) => ToList( p[ 0 ] ).Where( x => ToList( p[ 1 ] ).Contains( x ) ).ToList() ),
			new FunctionVar( "List.FirstOrNull", 1, ( c, p ) => ToList( p[ 0 ] ).FirstOrDefault() )
		};

		public static SystemVarCollection CreateStandardCollection() {
			var collection = new SystemVarCollection();
			foreach( var variable in _StandardVariables ) {
				collection.Add( variable );
			}

			return collection;
		}

		/// <summary>
		/// The standard function with the name and parameter count, or null.
		/// </summary>
		internal static SystemVar GetStandardVariable( string name, int paramCount ) {
			return _StandardVariables.FirstOrDefault( v => v.Name == name && v.ParameterCount == paramCount );
		}

		private static DateTime ToDateTime( CallingContext context, object value ) {
			if( !TypeTools.TryConvertValue( value, SystemVarDataType.DateTime, context?.FormatInformations, out var result ) || result == null ) {
				throw new EvaluationException( "'" + value + "' is no date or time" );
			}

			return (DateTime)result;
		}

		private static int ToInt( CallingContext context, object value ) {
			if( !TypeTools.TryConvertValue( value, SystemVarDataType.Integer, context?.FormatInformations, out var result ) || result == null ) {
				throw new EvaluationException( "'" + value + "' is no integer" );
			}

			return (int)result;
		}

		private static string ToText( CallingContext context, object value ) {
			return TypeTools.TryConvertValue( value, SystemVarDataType.String, context?.FormatInformations, out var result ) ? (string)result : null;
		}

		private static List<object> ToList( object value ) {
			if( value == null ) {
				return new List<object>();
			}

			if( value is IList list ) {
				return list.Cast<object>().ToList();
			}

			throw new EvaluationException( "'" + value + "' is no list" );
		}

		/// <summary>
		/// A standard function with a fixed number of parameters.
		/// </summary>
		private class FunctionVar : CheckedSystemVar {
			private readonly int _ParameterCount;
			private readonly Func<CallingContext, object[], object> _Compute;

			public FunctionVar( string name, int parameterCount, Func<CallingContext, object[], object> compute ) : base( name, _Functions, name ) {
				_ParameterCount = parameterCount;
				_Compute = compute;
			}

			public override int ParameterCount => _ParameterCount;

			protected override object ComputeValue( CallingContext context, object[] parameters ) {
				return _Compute( context, parameters );
			}
		}
	}
}
