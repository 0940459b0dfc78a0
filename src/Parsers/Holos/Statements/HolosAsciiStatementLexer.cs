/*
 * Turns the lines of a Holos ASCII file into statement objects. GetNextStatement reads non-blank
 * lines and hands each to ProcessLine, which parses the leading numeric ID and dispatches by range
 * to the header, measuring process, data or comment parser. All parsers consume one shared
 * LineLexingContext from the left and record failures on it, and each failure is written to the
 * import log and turns that line into null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	/// <summary>
	/// Lexer to convert lines of holos ascii files into corresponding Statements
	/// </summary>
	public class HolosAsciiStatementLexer
	{
		#region Fields

		#region Private

		/// <summary>
		/// This is the only string delimiter; inside a quoted field, two of these in a row stand
		/// for one literal quote.
		/// </summary>
		private const Char QuotationCharacter = '"';
		private readonly LineCountingReader _Reader;
		private readonly ImportLog _ImportLog;

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="HolosAsciiStatementLexer"/> class.
		/// </summary>
		/// <param name="reader"> The used reader. </param>
		/// <param name="importLog"> The <see cref="ImportLog"/>. </param>
		public HolosAsciiStatementLexer(LineCountingReader reader, ImportLog importLog = null)
		{
			if ( reader == null )
				throw new ArgumentNullException( "reader" );

			this._Reader = reader;
			// A default log is created when none is passed, so the error paths below can append to
			// it without a null check.
			this._ImportLog = importLog ?? new ImportLog( ImportLogType.Import, String.Empty, null );
		}

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Gets the next statement.
		/// </summary>
		/// <returns> A statement matching the current line. </returns>
		public IHolosAsciiStatement GetNextStatement()
		{
			IHolosAsciiStatement statement = null;
			// A line that yields null, through a parse error or an ignored ID, does not end
			// reading; only a null token from the reader stops the loop.
			while ( null == statement )
			{
				GeneralToken<String> holosDataToken = this._Reader.ReadLineToken();

				if ( null == holosDataToken )
				{
					//end of stream
					return null;
				}
				else if ( String.IsNullOrWhiteSpace( holosDataToken.Value ) )
				{
					//empty line
					continue;
				}

				statement = this.ProcessLine( LineLexingHelper.ToLineLexingContext(holosDataToken));
			}

			return statement;
		}

		#endregion

		#region Private

		/// <summary>
		/// Processes a line.
		/// </summary>
		/// <param name="context"> The <see cref="LineLexingContext"/>. </param>
		/// <returns></returns>
		private IHolosAsciiStatement ProcessLine(LineLexingContext context)
		{
			GeneralToken<UInt16> holosId = this.ParseId( context );
			if ( null != context.GetError() )
			{
				// The context's line and position are shifted by one for the log, so an error at
				// line index 4, position 0 is logged as 5 and 1.
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}
			// The four ranges do not overlap, so the order of these checks does not change the
			// outcome; IDs such as 150 or 400 match none and end as null.
			if ( IsHeader( holosId.Value ) )
			{
				return this.ParseHeaderData( holosId, context );
			}

			if ( IsMeasureProcessInformation( holosId.Value ) )
			{
				return this.ParseMeasurementProcessData( holosId, context );
			}

			if ( IsStandardData( holosId.Value ) )
			{
				return this.ParseMeasurementData( holosId, context );
			}

			if ( IsComment( holosId.Value ) )
			{
				return this.ParseComment( holosId, context );
			}

			// other holos-ids will be ignored
			return null;
		}

		private IHolosAsciiStatement ParseHeaderData(GeneralToken<UInt16> holosId, LineLexingContext context)
		{
			// A header line carries two quoted fields after its ID, name then value; if either is
			// missing or unquoted, the whole line is dropped.
			GeneralToken<String> headerName = this.ParseString( context );
			if ( null != context.GetError() )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			GeneralToken<String> headerValue = this.ParseString( context );
			if ( null != context.GetError() )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			return new HolosAsciiHeaderStatement( holosId, headerName, headerValue );
		}

		private IHolosAsciiStatement ParseMeasurementProcessData(GeneralToken<UInt16> holosId, LineLexingContext context)
		{
			GeneralToken<String> valueString = this.ParseString( context );
			if ( null != context.GetError() )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			return new HolosAsciiMeasuringProcessStatement( holosId, valueString );
		}

		private IHolosAsciiStatement ParseMeasurementData(GeneralToken<UInt16> holosId, LineLexingContext context)
		{
			//read the running id
			GeneralToken<String> runningId = LineLexingHelper.ConsumeStringToWhitespace( context );
			// The running ID is unquoted and ends at the next whitespace; an empty value means the
			// line ended right after the holos ID.
			if ( String.IsNullOrEmpty( runningId.Value ) )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, String.Format( "Expected running id but found end of line" ), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			//read the measurement point
			GeneralToken<String> measurementPoint = this.ParseString( context );
			if ( null != context.GetError() )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			//collect all measurement values
			List<GeneralToken<String>> measurementValues = new List<GeneralToken<string>>();
			GeneralToken<String> measurementValue;
			// Each remaining whitespace-separated word is kept as a raw string until an empty
			// token marks the end of the line; no values gives an empty list.
			while ( !String.IsNullOrEmpty( ( measurementValue = LineLexingHelper.ConsumeStringToWhitespace( context ) ).Value ) )
			{
				measurementValues.Add( measurementValue );
			}

			return new HolosAsciiDataStatement( holosId, runningId, measurementPoint, measurementValues );
		}

		private IHolosAsciiStatement ParseComment(GeneralToken<UInt16> holosId, LineLexingContext context)
		{
			List<GeneralToken<String>> values = new List<GeneralToken<string>>();

			GeneralToken<String> runningId = LineLexingHelper.ConsumeStringToWhitespace( context );

			if ( String.IsNullOrEmpty( runningId.Value ) )
			{
				this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, String.Format( "Expected running id but found end of line" ), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
				return null;
			}

			// Trimming before each length check lets trailing whitespace end the loop instead of
			// raising an error; any unquoted text after the running ID rejects the line.
			context.TrimLeft();
			while ( 0 != context.GetLength() )
			{
				GeneralToken<String> quotedString = this.ParseString( context );

				if ( null != context.GetError() )
				{
					this._ImportLog.AppendStandardFormatedLogItem( LogState.Error, context.GetError(), context.GetLineNumber() + 1, context.GetLinePosition() + 1 );
					return null;
				}

				values.Add( quotedString );
				context.TrimLeft();
			}

			return new HolosAsciiCommentStatement( holosId, runningId, values );
		}

		private GeneralToken<String> ParseString(LineLexingContext context)
		{
			context.TrimLeft();

			if ( 0 == context.GetLength() )
			{
				context.SetError( String.Format( "Expected quote but found end of line" ) );
				return null;
			}

			if ( context[0] == QuotationCharacter )
			{
				//handle quoted string
				Int32 positionOfClosingQuote = LineLexingHelper.FindClosingQuote( context, QuotationCharacter, 0 );
				if ( -1 == positionOfClosingQuote )
				{
					// The rest of the line is consumed so the logged position points at the end of
					// the line.
					context.MoveStartIndex( context.GetLength() );
					context.SetError( String.Format( "Unexpected end of line; expected quote" ) );
					return null;
				}
				else
				{
					String regularString = QuotationCharacter.ToString( CultureInfo.InvariantCulture );
					String escapedRegularString = regularString + QuotationCharacter;

					Int32 absolutePosition = context.GetAbsolutePosition();
					Int32 linePosition = context.GetLinePosition();
					// Only the text between the quotes is kept, and doubled quotes are collapsed:
					// the field "a""b" yields a"b.
					String consumedString = context.Substring( 1, positionOfClosingQuote - 1 ).Replace( escapedRegularString, regularString );

					context.MoveStartIndex( positionOfClosingQuote + 1 );

					// The token length covers both quotes; for "ab" the closing quote is at index
					// 3, giving a length of 4.
					return context.TokenProvider.Create( absolutePosition, context.GetLineNumber(), positionOfClosingQuote + 1, linePosition, consumedString );
				}
			}
			else
			{
				context.SetError( String.Format( "Expected quote but found '{0}'", context[0] ) );
				return null;
			}
		}

		private GeneralToken<UInt16> ParseId(LineLexingContext context)
		{
			context.TrimLeft();
			if ( 0 == context.GetLength() )
			{
				context.SetError( "Expected ID but found end of line" );
				return null;
			}

			Int32 tokenLength = 0;
			// Counts the leading digits; the ID ends at the first non-digit or at the end of the
			// context.
			for ( ; tokenLength < context.GetLength(); ++tokenLength )
			{
				if ( !Char.IsDigit( context[tokenLength] ) )
				{
					break;
				}
			}

			// No digits means the first character is not a digit, and that character is named in
			// the error.
			if ( 0 == tokenLength )
			{
				context.SetError( String.Format( "Expected digit but found '{0}'", context[tokenLength] ) );
				return null;
			}

			Int32 absolutePosition = context.GetAbsolutePosition();
			Int32 linePosition = context.GetLinePosition();
			String idString = context.Substring( 0, tokenLength );

			UInt16 id;
			// A digit run can exceed the ushort range, for example 70000, which TryParse rejects;
			// the error then names the digits read.
			if ( !UInt16.TryParse( idString, out id ) )
			{
				context.SetError( String.Format( "Expected ID but found '{0}'", idString ) );
				return null;
			}

			// The context advances past the ID only after it parsed, leaving the rest of the line
			// for the statement-specific parser.
			context.MoveStartIndex( tokenLength );
			return context.TokenProvider.Create( absolutePosition, context.GetLineNumber(), tokenLength, linePosition, id );
		}

		/// <summary>
		/// This method checks the correct range for the given id.
		/// </summary>
		/// <param name="holosID">The id.</param>
		/// <returns>True, if the id is a header.</returns>
		private static Boolean IsHeader(UInt16 holosID)
		{
			// Any ID from 401 up to 65535 is a header; 400 itself is not.
			return holosID > 400;
		}

		/// <summary>
		/// This method checks the correct range for the given id.
		/// </summary>
		/// <param name="holosID">The id.</param>
		/// <returns>True, if the id is a measure process.</returns>
		private static Boolean IsMeasureProcessInformation(UInt16 holosID)
		{
			return ( holosID == 300 || holosID == 301 );
		}

		/// <summary>
		/// This method checks the correct range for the given id.
		/// </summary>
		/// <param name="holosID">The id.</param>
		/// <returns>True, if the id is a standard data statement.</returns>
		private static Boolean IsStandardData(UInt16 holosID)
		{
			// Part data covers 101 to 110 and feature data covers 201 to 205 plus 221, so 206 to
			// 220 are ignored; 111 is left to IsComment.
			Boolean isPartData = ( holosID > 100 && holosID < 111 );
			Boolean isFeatureData = ( holosID > 200 && ( holosID < 206 || holosID == 221 ) );
			return ( isPartData || isFeatureData );
		}

		/// <summary>
		/// This method checks the correct range for the given id.
		/// </summary>
		/// <param name="holosID">The id.</param>
		/// <returns>True, if the id is a comment statement.</returns>
		private static Boolean IsComment(UInt16 holosID)
		{
			// 111 sits just past the part data range, so it never reaches the data parser.
			return ( holosID == 111 );
		}

		#endregion

		#endregion
	}
}
