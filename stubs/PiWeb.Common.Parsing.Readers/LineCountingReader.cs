// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a line reader that counts lines and characters.
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// Reads a text line by line and counts lines and characters. A line break counts as one character,
	/// whatever its form. Disposing it disposes the inner reader.
	/// </summary>
	public class LineCountingReader : IDisposable {
		private readonly TextReader _Reader;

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
			var line = _Reader.ReadLine();
			if( line == null ) return null;

			PreviousLineCount = LineCount;
			PreviousCharacterCount = CharacterCount;
			LineCount++;
			CharacterCount += line.Length + 1;
			return line;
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
