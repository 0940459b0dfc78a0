// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables): makes any text a variable name.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables {
	/// <summary>
	/// Encodes a text (e.g. a column header "Part No.") as a name an expression can use after "$": letters and
	/// digits stay, any other character becomes _xHHHH_ (its UTF-16 code), and so does the "_" of a "_x".
	/// The expression parser decodes these names back.
	/// </summary>
	public static class SystemVarNameEncoder {
		public static string EncodeIdentifier( string text ) {
			var result = new StringBuilder();
			for( var i = 0; i < text.Length; i++ ) {
				var c = text[ i ];
				var keep = char.IsLetterOrDigit( c ) || ( c == '_' && ( i + 1 >= text.Length || text[ i + 1 ] != 'x' ) );
				if( keep ) {
					result.Append( c );
				}
				else {
					result.Append( "_x" ).Append( ( (int)c ).ToString( "X4", CultureInfo.InvariantCulture ) ).Append( '_' );
				}
			}

			return result.ToString();
		}

		internal static string DecodeIdentifier( string name ) {
			return Regex.Replace( name, "_x([0-9A-Fa-f]{4})_", m => ( (char)Convert.ToInt32( m.Groups[ 1 ].Value, 16 ) ).ToString() );
		}
	}
}
