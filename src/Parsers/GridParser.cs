/*
 * Splits a lexed line into delimiter-separated string tokens, optionally checking a fixed sequence
 * of leading header names first. It also offers helpers that drop trailing blank tokens and reject
 * header rows with blank fields. Problems go to the ImportLog with 1-based line and column
 * numbers, taken from the token positions plus one, and the caller gets null or false.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers {
	public static class GridParser {
		/// <summary>
		/// Replaces FieldValues instead of changing it in place. For ["a", "", " "], i ends at 0
		/// and the list becomes ["a"]. An all-blank list becomes empty, and a list whose last value
		/// is nonblank is left as it is.
		/// </summary>
		public static void TrimValueGrid( TokenCollection tokenCollection ) {
			int i;
			for( i = tokenCollection.FieldValues.Count - 1; i >= 0 && string.IsNullOrWhiteSpace( tokenCollection.FieldValues[ i ].Value ); i-- ) ;

			if( i == -1 ) {
				if( tokenCollection.FieldValues.Count != 0 ) {
					tokenCollection.FieldValues = new List<GeneralToken<string>>();
				}
			} else if( i < tokenCollection.FieldValues.Count - 1 ) {
				tokenCollection.FieldValues = new List<GeneralToken<string>>( tokenCollection.FieldValues.Take( i + 1 ) );
			}
		}

		/// <summary>
		/// Stops at the first blank field and logs only that one.
		/// </summary>
		public static bool HasNoEmptyFields( TokenCollection header, ImportLog importLog ) {
			foreach( var gt in header.FieldValues ) {
				if( string.IsNullOrWhiteSpace( gt.Value ) ) {
					importLog.AppendStandardFormatedLogItem( LogState.Error, string.Format( "Found empty header element" ), line: gt.Line + 1, column: gt.LinePosition + 1 );
					return false;
				}
			}

			return true;
		}

		public static TokenCollection ParseValueGrid( LineLexingContext context, char delimiter, ImportLog importLog ) {
			return ParseValueGrid( context, delimiter, new string[ 0 ], importLog );
		}

		/// <summary>
		/// Fixed entries are compared without regard to case and consumed, and they are not added
		/// to the result. A missing or different header aborts with null.
		/// </summary>
		public static TokenCollection ParseValueGrid( LineLexingContext context, char delimiter, IEnumerable<string> fixedEntries, ImportLog importLog ) {
			var result = new TokenCollection();

			foreach( var fixedEntry in fixedEntries ) {
				var element = ParseElement( context, delimiter );
				if( element.Value == null ) {
					importLog.AppendStandardFormatedLogItem( LogState.Error, string.Format( "Expected header '{0}' but reached end of line", fixedEntry ), line: element.Line + 1, column: element.LinePosition + 1 );
					return null;
				}

				if( !element.Value.Equals( fixedEntry, StringComparison.OrdinalIgnoreCase ) ) {
					importLog.AppendStandardFormatedLogItem( LogState.Error, string.Format( "Expected header '{0}' but found header '{1}'", fixedEntry, element.Value ), line: element.Line + 1, column: element.LinePosition + 1 );
					return null;
				}
			}

			GeneralToken<string> gt;
			// Only an exhausted context yields a null value. A field that is empty between two
			// delimiters is "" and is kept, but a trailing delimiter does not produce an extra
			// empty field.
			while( ( gt = ParseElement( context, delimiter ) ).Value != null ) {
				result.FieldValues.Add( gt );
			}

			return result;
		
		}

		private static GeneralToken<string> ParseElement( LineLexingContext context, char delimiter ) {
			if( context.IsEmpty() ) {
				return context.TokenProvider.Create<string>(context.GetAbsolutePosition(), context.GetLineNumber(), 0, context.GetLinePosition(), null);
			}

			int i = 0;
			while( i < context.GetLength() && context[ i ] != delimiter ) {
				i++;
			}

			int position = context.GetAbsolutePosition();
			int linePosition = context.GetLinePosition();
			string text = context.Substring(0, i);
			// Skips the delimiter when one was found, but never moves beyond the end of the line.
			context.MoveStartIndex( Math.Min( i + 1, context.GetLength() ) );

			return context.TokenProvider.Create(position, context.GetLineNumber(), i, linePosition, text);
		}
	}
}
