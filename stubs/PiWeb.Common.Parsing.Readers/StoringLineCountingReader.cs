// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a line counting reader that keeps its last line and can read it again.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// Keeps the last line read; after <see cref="ReReadLastLine"/> the next read returns it again
	/// (the counters keep describing that line).
	/// </summary>
	public class StoringLineCountingReader : LineCountingReader {
		private bool _ReRead;

		public StoringLineCountingReader( StreamReader reader, GeneralTokenProvider tokenProvider ) : base( reader, tokenProvider ) {
		}

		public GeneralToken<string> LastReadLine { get; private set; }

		public override string ReadLine() {
			if( _ReRead && LastReadLine != null ) {
				_ReRead = false;
				return LastReadLine.Value;
			}

			_ReRead = false;
			var line = base.ReadLine();
			if( line != null )
				LastReadLine = TokenProvider.Create( PreviousCharacterCount, PreviousLineCount, line.Length, 0, line );
			return line;
		}

		public void ReReadLastLine() {
			_ReRead = true;
		}
	}
}
