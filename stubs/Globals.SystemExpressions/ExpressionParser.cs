// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions): the parser and the parsed expression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions {
	/// <summary>
	/// Parses a text. Outside of expressions: "$Name" is a variable, "${ expression }" an expression, "$$" a "$",
	/// anything else plain text. Expressions: "text" (with \" and \\), numbers (12, -1, 1.5), null, lists [a, b],
	/// variables Name or $Name (names encoded by <see cref="SystemVarNameEncoder"/>; bare names may contain dots,
	/// e.g. String.Left), calls Name(a, b) and indexing x[0].
	/// </summary>
	internal class ExpressionParser {
		private readonly string _Text;
		private int _Pos;

		private ExpressionParser( string text ) {
			_Text = text;
		}

		public static Node Parse( string text ) {
			return new ExpressionParser( text ).ParseText();
		}

		private Node ParseText() {
			var parts = new List<Node>();
			var plain = new StringBuilder();
			while( _Pos < _Text.Length ) {
				var c = _Text[ _Pos ];
				var next = _Pos + 1 < _Text.Length ? _Text[ _Pos + 1 ] : '\0';
				if( c == '$' && ( next == '{' || IsNameChar( next ) ) ) {
					if( plain.Length > 0 ) {
						parts.Add( new ConstantNode( plain.ToString() ) );
						plain.Clear();
					}

					if( next == '{' ) {
						_Pos += 2;
						parts.Add( ParseExpression() );
						SkipWhiteSpace();
						Expect( '}' );
					}
					else {
						var start = _Pos++;
						parts.Add( new VariableNode( start, ReadName( false ), new List<Node>() ) );
					}
				}
				else {
					plain.Append( c );
					_Pos += c == '$' && next == '$' ? 2 : 1;
				}
			}

			if( plain.Length > 0 || parts.Count == 0 ) {
				parts.Add( new ConstantNode( plain.ToString() ) );
			}

			return parts.Count == 1 ? parts[ 0 ] : new TextNode( parts );
		}

		private Node ParseExpression() {
			SkipWhiteSpace();
			var start = _Pos;
			if( _Pos >= _Text.Length ) {
				throw Error( "expression expected" );
			}

			Node node;
			var c = _Text[ _Pos ];
			if( c == '"' ) {
				node = new ConstantNode( ReadString() );
			}
			else if( char.IsDigit( c ) || ( c == '-' && _Pos + 1 < _Text.Length && char.IsDigit( _Text[ _Pos + 1 ] ) ) ) {
				node = new ConstantNode( ReadNumber() );
			}
			else if( c == '[' ) {
				_Pos++;
				node = new ListNode( start, ParseList( ']' ) );
			}
			else if( ( c == '$' && _Pos + 1 < _Text.Length && IsNameChar( _Text[ _Pos + 1 ] ) ) || char.IsLetter( c ) || c == '_' ) {
				var isBare = c != '$';
				if( !isBare ) {
					_Pos++;
				}

				var name = ReadName( isBare );
				SkipWhiteSpace();
				if( isBare && name == "null" ) {
					node = new ConstantNode( null );
				}
				else if( _Pos < _Text.Length && _Text[ _Pos ] == '(' ) {
					_Pos++;
					node = new VariableNode( start, name, ParseList( ')' ) );
				}
				else {
					node = new VariableNode( start, name, new List<Node>() );
				}
			}
			else {
				throw Error( "unexpected character '" + c + "'" );
			}

			SkipWhiteSpace();
			while( _Pos < _Text.Length && _Text[ _Pos ] == '[' ) {
				var indexStart = _Pos++;
				var index = ParseExpression();
				SkipWhiteSpace();
				Expect( ']' );
				node = new IndexNode( indexStart, node, index );
				SkipWhiteSpace();
			}

			return node;
		}

		/// <summary>
		/// Parses comma-separated expressions up to <paramref name="end"/> (the opening bracket is read already).
		/// </summary>
		private List<Node> ParseList( char end ) {
			var items = new List<Node>();
			SkipWhiteSpace();
			if( _Pos < _Text.Length && _Text[ _Pos ] == end ) {
				_Pos++;
				return items;
			}

			while( true ) {
				items.Add( ParseExpression() );
				SkipWhiteSpace();
				if( _Pos < _Text.Length && _Text[ _Pos ] == ',' ) {
					_Pos++;
					continue;
				}

				Expect( end );
				return items;
			}
		}

		private string ReadString() {
			var result = new StringBuilder();
			_Pos++;
			while( _Pos < _Text.Length && _Text[ _Pos ] != '"' ) {
				if( _Text[ _Pos ] == '\\' && _Pos + 1 < _Text.Length ) {
					_Pos++;
				}

				result.Append( _Text[ _Pos++ ] );
			}

			Expect( '"' );
			return result.ToString();
		}

		private object ReadNumber() {
			var start = _Pos++;
			while( _Pos < _Text.Length && ( char.IsDigit( _Text[ _Pos ] ) || ( _Text[ _Pos ] == '.' && _Pos + 1 < _Text.Length && char.IsDigit( _Text[ _Pos + 1 ] ) ) ) ) {
				_Pos++;
			}

			var text = _Text.Substring( start, _Pos - start );
			if( int.TryParse( text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number ) ) {
				return number;
			}

			return double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );
		}

		private string ReadName( bool allowDots ) {
			var start = _Pos;
			while( _Pos < _Text.Length && ( IsNameChar( _Text[ _Pos ] ) || ( allowDots && _Text[ _Pos ] == '.' && _Pos + 1 < _Text.Length && ( char.IsLetter( _Text[ _Pos + 1 ] ) || _Text[ _Pos + 1 ] == '_' ) ) ) ) {
				_Pos++;
			}

			return SystemVarNameEncoder.DecodeIdentifier( _Text.Substring( start, _Pos - start ) );
		}

		private static bool IsNameChar( char c ) {
			return char.IsLetterOrDigit( c ) || c == '_';
		}

		private void SkipWhiteSpace() {
			while( _Pos < _Text.Length && char.IsWhiteSpace( _Text[ _Pos ] ) ) {
				_Pos++;
			}
		}

		private void Expect( char c ) {
			if( _Pos >= _Text.Length || _Text[ _Pos ] != c ) {
				throw Error( "'" + c + "' expected" );
			}

			_Pos++;
		}

		private LanguageException Error( string what ) {
			var found = _Pos < _Text.Length ? "'" + _Text[ _Pos ] + "'" : "the end of the text";
			return new LanguageException( "Syntax error at position " + ( _Pos + 1 ) + " (at " + found + "): " + what + "." );
		}
	}

	/// <summary>
	/// A parsed expression; <see cref="Position"/> is its place in the text (0-based).
	/// </summary>
	internal abstract class Node {
		protected Node( int position ) {
			Position = position;
		}

		public int Position { get; }

		public abstract object Eval( CallingContext context );
	}

	internal class ConstantNode : Node {
		private readonly object _Value;

		public ConstantNode( object value ) : base( 0 ) {
			_Value = value;
		}

		public override object Eval( CallingContext context ) {
			return _Value;
		}
	}

	/// <summary>
	/// Plain text with values in it: the values are written as text (null as nothing) and joined.
	/// </summary>
	internal class TextNode : Node {
		private readonly List<Node> _Parts;

		public TextNode( List<Node> parts ) : base( 0 ) {
			_Parts = parts;
		}

		public override object Eval( CallingContext context ) {
			var result = new StringBuilder();
			foreach( var part in _Parts ) {
				if( TypeTools.TryConvertValue( part.Eval( context ), SystemVarDataType.String, context.FormatInformations, out var text ) ) {
					result.Append( text );
				}
			}

			return result.ToString();
		}
	}

	internal class ListNode : Node {
		private readonly List<Node> _Items;

		public ListNode( int position, List<Node> items ) : base( position ) {
			_Items = items;
		}

		public override object Eval( CallingContext context ) {
			return _Items.Select( item => item.Eval( context ) ).ToList();
		}
	}

	/// <summary>
	/// A variable or call: looked up in the collection by name and parameter count, then among the standard
	/// functions.
	/// </summary>
	internal class VariableNode : Node {
		private readonly string _Name;
		private readonly List<Node> _Arguments;

		public VariableNode( int position, string name, List<Node> arguments ) : base( position ) {
			_Name = name;
			_Arguments = arguments;
		}

		public override object Eval( CallingContext context ) {
			var variable = context.Variables?.GetVariable( _Name, _Arguments.Count ) ?? SystemVarCollectionHelper.GetStandardVariable( _Name, _Arguments.Count );
			if( variable == null ) {
				throw new LanguageException( "Unknown variable or function '" + _Name + "' with " + _Arguments.Count + " parameter(s) at position " + ( Position + 1 ) + "." );
			}

			return variable.GetValue( context, _Arguments.Select( a => a.Eval( context ) ).ToArray() );
		}
	}

	/// <summary>
	/// x[i]: the i-th item of a list or the i-th character of a text (counted from 0); null if there is none.
	/// </summary>
	internal class IndexNode : Node {
		private readonly Node _Target;
		private readonly Node _Index;

		public IndexNode( int position, Node target, Node index ) : base( position ) {
			_Target = target;
			_Index = index;
		}

		public override object Eval( CallingContext context ) {
			var target = _Target.Eval( context );
			var indexValue = _Index.Eval( context );
			if( !TypeTools.TryConvertValue( indexValue, SystemVarDataType.Integer, context.FormatInformations, out var converted ) || converted == null ) {
				throw new EvaluationException( "The index '" + indexValue + "' at position " + ( Position + 1 ) + " is no integer." );
			}

			var index = (int)converted;
			switch( target ) {
				case null:
					return null;
				case string text:
					return index >= 0 && index < text.Length ? text[ index ].ToString() : null;
				case IList list:
					return index >= 0 && index < list.Count ? list[ index ] : null;
			}

			throw new EvaluationException( "The value '" + target + "' indexed at position " + ( Position + 1 ) + " is no text or list." );
		}
	}
}
