/*
 * Reads a control file in which each nonblank line has the form "name: path" and turns every valid
 * line into an AdditionalDataEntry that pairs a characteristic path with a file name. Each line
 * gets its own lexing context, and the private parse helpers record the first problem on that
 * context with SetError and return null. ParseControlFile then checks the context, not the return
 * value, to decide whether to keep the entry or to record the message in Errors. Errors and
 * HasErrors build up across calls until Reset is called.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

using log4net;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.Qdb.Import {
	public class ControlFileParser {
		private static readonly ILog _Log = LogManager.GetLogger( "ControlFileParser" );


		/// <summary>
		/// Once set to true by a failing line, this stays true until Reset, even if later calls
		/// parse cleanly.
		/// </summary>
		public bool HasErrors { get; set; }
		public List<string> Errors { get; private set; }



		public ControlFileParser() {
			Errors = new List<string>();
		}

		public List<AdditionalDataEntry> ParseControlFile( Stream input ) {
			var result = new List<AdditionalDataEntry>();

			using( var sr = new LineCountingReader( new StreamReader( input, Encoding.Default ), CompleteGeneralTokenProvider.Instance ) ) {
				while( true ) {
					var line = sr.ReadLineToken();
					// A null token marks the end of the stream.
					if( line == null ) break;
					// Blank or whitespace-only lines are skipped without raising an error.
					if( string.IsNullOrWhiteSpace( line.Value ) ) continue;

					var context = line.ToLineLexingContext();
					var entry = ParseControlFileLine( context );

					// Every null return from the line parse comes with an error set on the
					// context, so checking the error alone is enough to reject the entry.
					var error = context.GetError();
					if( error != null ) {
						HasErrors = true;

						Errors.Add( error );
						_Log.Error( context.GetError() );
					} else {
						result.Add( entry );
					}
				}
			}

			return result;
		}

		/// <summary>
		/// For "data.txt: Meas|Diameter/Max", the name field reads "data.txt", the ':' and the
		/// spaces after it are skipped, and the path becomes Diameter then Max.
		/// </summary>
		private static AdditionalDataEntry ParseControlFileLine( LineLexingContext context ) {
			var fileName = ParseFileNameField( context );
			if( context.GetError() != null ) return null;

			if( string.IsNullOrEmpty( fileName.Value ) ) {
				context.SetError( "Name field of control file entries may not be empty" );
				return null;
			}

			// ParseFileNameField stops before ':' without consuming it, so an empty remainder
			// means the line had no colon.
			if( context.GetLength() == 0 ) {
				context.SetError( "Expected ':' after name field in control file entry" );
				return null;
			}

			if( context[ 0 ] != ':' ) {
				context.SetError( "Expected ':' after name field in control file entry" );
				return null;
			}

			context.MoveStartIndex( 1 );
			context.TrimLeft();

			var characteristicPath = ParsePath( context );
			if( context.GetError() != null ) return null;

			return new AdditionalDataEntry( characteristicPath, fileName.Value );
		}

		/// <summary>
		/// Starts at PathInformation.Root and appends one Characteristic element for each path
		/// element. A leading "Meas" in any letter case is dropped, so "Meas/A/B" and "A/B" give
		/// the same path. Nothing after the colon yields Root, and an inner empty element such as
		/// "A//B" is an error.
		/// </summary>
		private static PathInformation ParsePath( LineLexingContext context ) {
			bool isMainCharacteristic = true;
			var result = PathInformation.Root;

			while( context.GetLength() > 0 ) {
				var name = ParseNextPathElement( context );
				if( string.IsNullOrEmpty( name.Value ) ) {
					context.SetError( "Path elements may not be empty" );
					return null;
				}

				if( name.Value.Equals( "Meas", StringComparison.OrdinalIgnoreCase ) ) {
					if( !isMainCharacteristic ) {
						context.SetError( "Special path element 'Meas' may only occur at the beginning of a path" );
						return null;
					}

					// Clearing the flag makes a second "Meas", as in "Meas/Meas", fail.
					isMainCharacteristic = false;
				} else {
					isMainCharacteristic = false;
					result = PathInformation.Combine( result, new PathElement( InspectionPlanEntity.Characteristic, name.Value ) );
				}
			}

			return result;
		}

		/// <summary>
		/// Scans to the next '|' or '/' and builds the token from the text before it, cut at
		/// LineLexingHelper.TrimEndIndex. It then moves past the delimiter. Math.Min keeps the
		/// start inside the line when no delimiter follows, so a trailing "A/" ends the path
		/// without an empty element.
		/// </summary>
		private static GeneralToken<string> ParseNextPathElement( LineLexingContext context ) {
			int i = 0;
			while( i < context.GetLength() && context[ i ] != '|' && context[ i ] != '/' ) {
				i++;
			}

			int trimmedEnd = LineLexingHelper.TrimEndIndex( context, i );
			var result = context.TokenProvider.Create( context.GetAbsolutePosition(), context.GetLineNumber(), trimmedEnd, context.GetLinePosition(), context.Substring( 0, trimmedEnd ) );
			context.MoveStartIndex( Math.Min( i + 1, context.GetLength() ) );
			return result;
		}

		/// <summary>
		/// Scans up to ':' and rejects '/', '\\' and any character from Path.GetInvalidPathChars or
		/// Path.GetInvalidFileNameChars, so the name must be a single file name. The loop stops at
		/// ':' before this check, so the colon itself never counts as invalid.
		/// </summary>
		private static GeneralToken<string> ParseFileNameField( LineLexingContext context ) {
			int i = 0;
			while( i < context.GetLength() && context[ i ] != ':' ) {
				if( context[ i ] == '/' || context[ i ] == '\\' ) {
					context.SetError( string.Format( "Found path delimiter {0} in a file reference of a control file. This is not permitted for security reasons.", context[ i ] ) );
					return null;
				}

				if( Path.GetInvalidPathChars().Contains( context[ i ] ) || Path.GetInvalidFileNameChars().Contains( context[ i ] ) ) {
					context.SetError( string.Format( "Found invalid character {0} in a file reference of an control file.", context[ i ] ) );
					return null;
				}

				i++;
			}

			int trimmedEnd = LineLexingHelper.TrimEndIndex( context, i );
			var result = context.TokenProvider.Create( context.GetAbsolutePosition(), context.GetLineNumber(), trimmedEnd, context.GetLinePosition(), context.Substring( 0, trimmedEnd ) );
			// Advances only to the colon, leaving it at index 0 for the caller's check.
			context.MoveStartIndex( i );
			return result;
		}

		public void Reset() {
			HasErrors = false;
			Errors.Clear();
		}
	}

	/// <summary>
	/// Immutable result of one control line, holding the target characteristic path and the
	/// referenced file name.
	/// </summary>
	public class AdditionalDataEntry {
		public readonly PathInformation TargetCharacteristic;
		public readonly string AdditionalDataPath;

		public AdditionalDataEntry( PathInformation targetCharacteristic, string additionalDataPath ) {
			TargetCharacteristic = targetCharacteristic;
			AdditionalDataPath = additionalDataPath;
		}
	}
}
