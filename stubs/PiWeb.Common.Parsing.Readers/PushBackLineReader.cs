// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a line reader that takes back one line.
namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// Reads line tokens from a <see cref="LineCountingReader"/>; a token pushed back is returned by the
	/// next read. Pushing back null (end of input seen) makes the next read return null.
	/// </summary>
	public class PushBackLineReader {
		private readonly LineCountingReader _Reader;
		private GeneralToken<string> _PushedBack;
		private bool _HasPushedBack;

		public PushBackLineReader( LineCountingReader reader ) {
			_Reader = reader;
		}

		public GeneralToken<string> ReadLineToken() {
			if( _HasPushedBack ) {
				_HasPushedBack = false;
				var token = _PushedBack;
				_PushedBack = null;
				return token;
			}

			return _Reader.ReadLineToken();
		}

		public void PushBackLineToken( GeneralToken<string> token ) {
			_PushedBack = token;
			_HasPushedBack = true;
		}
	}
}
