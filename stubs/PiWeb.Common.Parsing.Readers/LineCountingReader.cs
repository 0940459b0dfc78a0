// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a line reader that counts lines and characters.
using System;
using System.IO;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// Reads a text line by line (breaks CR LF, CR or LF, as <see cref="TextReader.ReadLine"/>) and counts
	/// the lines and the characters read, line breaks included, so that offsets are those of the text.
	/// Disposing it disposes the inner reader.
	/// </summary>
	public class LineCountingReader : IDisposable {
		private readonly TextReader _Reader;
		private readonly StringBuilder _Line = new StringBuilder();

		public LineCountingReader( TextReader reader, GeneralTokenProvider tokenProvider ) {
			_Reader = reader ?? throw new ArgumentNullException( nameof( reader ) );
			TokenProvider = tokenProvider ?? CompleteGeneralTokenProvider.Instance;
		}

		public GeneralTokenProvider TokenProvider { get; }

		/// <summary>Lines read so far, i.e. the 0-based index of the next line.</summary>
		public int LineCount { get; private set; }

		/// <summary>Characters read so far, i.e. the absolute offset where the next line starts.</summary>
		public int CharacterCount { get; private set; }

		/// <summary>0-based index of the line returned by the last read.</summary>
		public int PreviousLineCount { get; private set; }

		/// <summary>Absolute offset where the line returned by the last read starts.</summary>
		public int PreviousCharacterCount { get; private set; }

		/// <summary>The next line without its line break, or null at the end.</summary>
		public virtual string ReadLine() {
			_Line.Clear();
			int breakLength = 0;
			int c;
			while( ( c = _Reader.Read() ) != -1 ) {
				if( c == '\n' ) {
					breakLength = 1;
					break;
				}

				if( c == '\r' ) {
					breakLength = 1;
					if( _Reader.Peek() == '\n' ) {
						_Reader.Read();
						breakLength = 2;
					}

					break;
				}

				_Line.Append( (char)c );
			}

			if( c == -1 && _Line.Length == 0 ) return null;

			PreviousLineCount = LineCount;
			PreviousCharacterCount = CharacterCount;
			LineCount++;
			CharacterCount += _Line.Length + breakLength;
			return _Line.ToString();
		}

		/// <summary>The next line as a token (line position 0), or null at the end.</summary>
		public GeneralToken<string> ReadLineToken() {
			var line = ReadLine();
			if( line == null ) return null;
			return TokenProvider.Create( PreviousCharacterCount, PreviousLineCount, line.Length, 0, line );
		}

		public void Dispose() {
			_Reader.Dispose();
		}
	}
}
