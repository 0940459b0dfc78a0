// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): helpers for lexing with a LineLexingContext.
namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	public static class LineLexingHelper {
		/// <summary>A lexing context over the token's text, with the token's positions and provider.</summary>
		public static LineLexingContext ToLineLexingContext( this GeneralToken<string> token ) {
			return new LineLexingContext( token.Value, token.Position, token.Line, token.LinePosition, token.TokenProvider );
		}

		/// <summary>end moved back over whitespace: "ABC  =1" with end at '=' gives 3.</summary>
		public static int TrimEndIndex( this LineLexingContext context, int end ) {
			while( end > 0 && char.IsWhiteSpace( context[ end - 1 ] ) ) {
				end--;
			}

			return end;
		}

		/// <summary>The first index &gt;= index that is not whitespace (or the view length).</summary>
		public static int TrimStartIndex( this LineLexingContext context, int index ) {
			while( index < context.GetLength() && char.IsWhiteSpace( context[ index ] ) ) {
				index++;
			}

			return index;
		}

		/// <summary>
		/// A token for the rest of the view after leading whitespace (trailing whitespace is kept);
		/// the view becomes empty.
		/// </summary>
		public static GeneralToken<string> ConsumeStringToEnd( this LineLexingContext context ) {
			context.TrimLeft();
			var token = context.ToGeneralToken();
			context.MoveStartIndex( context.GetLength() );
			return token;
		}

		/// <summary>
		/// Skips leading whitespace and gives a token up to the next whitespace (empty at the end of the
		/// view); the view moves to that whitespace.
		/// </summary>
		public static GeneralToken<string> ConsumeStringToWhitespace( this LineLexingContext context ) {
			context.TrimLeft();
			int i = 0;
			while( i < context.GetLength() && !char.IsWhiteSpace( context[ i ] ) ) {
				i++;
			}

			var token = context.CreateSubstringToken( 0, i );
			context.MoveStartIndex( i );
			return token;
		}

		/// <summary>
		/// Index of the quote that closes the one at openIndex, or -1. A doubled quote is an escaped
		/// quote and does not close.
		/// </summary>
		public static int FindClosingQuote( this LineLexingContext context, char quote, int openIndex ) {
			int i = openIndex + 1;
			while( i < context.GetLength() ) {
				if( context[ i ] == quote ) {
					if( i + 1 < context.GetLength() && context[ i + 1 ] == quote ) {
						i += 2;
						continue;
					}

					return i;
				}

				i++;
			}

			return -1;
		}
	}
}
