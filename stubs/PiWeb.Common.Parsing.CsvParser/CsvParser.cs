// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): splits a CSV text into a table of cells.
using System.Collections.Generic;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// Splits a text into rows at line breaks (CR LF, CR or LF) and rows into cells at the separators.
	/// A cell that starts with the text qualifier runs to the closing qualifier, across separators and
	/// line breaks; a doubled qualifier inside it stands for one. Each cell keeps a token with its raw
	/// text and position.
	/// </summary>
	public class CsvParser {
		private readonly string _Text;
		private readonly Settings _Settings;
		private int _Position;
		private int _Line;
		private int _LineStart;

		public CsvParser( string text, Settings settings ) {
			_Text = text ?? string.Empty;
			_Settings = settings;
		}

		public CsvTable Parse() {
			_Position = 0;
			_Line = 0;
			_LineStart = 0;

			var rows = new List<List<CsvCell>>();
			while( _Position < _Text.Length ) {
				var row = new List<CsvCell>();
				if( !IsLineBreak( _Text[ _Position ] ) ) {
					row.Add( ReadCell() );
					while( _Position < _Text.Length && IsSeparator( _Text[ _Position ] ) ) {
						_Position++;
						if( !_Settings.ConsiderConsecutiveSeparator ) {
							while( _Position < _Text.Length && IsSeparator( _Text[ _Position ] ) ) {
								_Position++;
							}
						}

						row.Add( ReadCell() );
					}
				}

				rows.Add( row );
				if( _Position < _Text.Length )
					SkipLineBreak();
			}

			return new CsvTable( rows );
		}

		private CsvCell ReadCell() {
			var qualifier = _Settings.TextQualifier;
			if( qualifier == '\0' || _Position >= _Text.Length || _Text[ _Position ] != qualifier ) {
				int start = _Position;
				while( _Position < _Text.Length && !IsSeparator( _Text[ _Position ] ) && !IsLineBreak( _Text[ _Position ] ) ) {
					_Position++;
				}

				var text = _Text.Substring( start, _Position - start );
				return new CsvCell( text, new CsvToken( text, start, start - _LineStart, _Line, text.Length ) );
			}

			_Position++;
			int contentStart = _Position;
			int contentLine = _Line;
			int contentLinePosition = contentStart - _LineStart;
			var value = new StringBuilder();
			while( _Position < _Text.Length ) {
				char c = _Text[ _Position ];
				if( c == qualifier ) {
					if( _Position + 1 < _Text.Length && _Text[ _Position + 1 ] == qualifier ) {
						value.Append( qualifier );
						_Position += 2;
						continue;
					}

					break;
				}

				if( IsLineBreak( c ) ) {
					int breakStart = _Position;
					SkipLineBreak();
					value.Append( _Text, breakStart, _Position - breakStart );
					continue;
				}

				value.Append( c );
				_Position++;
			}

			var raw = _Text.Substring( contentStart, _Position - contentStart );
			if( _Position < _Text.Length )
				_Position++;

			// Text after the closing qualifier, up to the next separator, still belongs to the cell.
			while( _Position < _Text.Length && !IsSeparator( _Text[ _Position ] ) && !IsLineBreak( _Text[ _Position ] ) ) {
				value.Append( _Text[ _Position ] );
				_Position++;
			}

			return new CsvCell( value.ToString(), new CsvToken( raw, contentStart, contentLinePosition, contentLine, raw.Length ) );
		}

		private void SkipLineBreak() {
			if( _Text[ _Position ] == '\r' && _Position + 1 < _Text.Length && _Text[ _Position + 1 ] == '\n' )
				_Position += 2;
			else
				_Position++;
			_Line++;
			_LineStart = _Position;
		}

		private bool IsSeparator( char c ) {
			return _Settings.Separators.Contains( c );
		}

		private static bool IsLineBreak( char c ) {
			return c == '\r' || c == '\n';
		}
	}
}
