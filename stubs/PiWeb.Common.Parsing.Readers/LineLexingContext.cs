// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a movable view over one line of text for lexers.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// A view (start, length) over the text of one token, usually a line. Indices taken by its
	/// methods are relative to the start of the current view. Views can be saved and restored
	/// (<see cref="PushView"/>, <see cref="PopView"/>); the error message belongs to the whole context.
	/// </summary>
	public class LineLexingContext {
		private readonly string _Text;
		private readonly int _Position;
		private readonly int _Line;
		private readonly int _LinePosition;
		private readonly Stack<KeyValuePair<int, int>> _Views = new Stack<KeyValuePair<int, int>>();
		private int _Start;
		private int _Length;
		private string _Error;

		internal LineLexingContext( string text, int position, int line, int linePosition, GeneralTokenProvider tokenProvider ) {
			_Text = text ?? string.Empty;
			_Position = position;
			_Line = line;
			_LinePosition = linePosition;
			_Length = _Text.Length;
			TokenProvider = tokenProvider;
		}

		public GeneralTokenProvider TokenProvider { get; }

		public char this[ int index ] => _Text[ _Start + index ];

		public int GetLength() {
			return _Length;
		}

		public bool IsEmpty() {
			return _Length == 0;
		}

		public void MoveStartIndex( int count ) {
			_Start += count;
			_Length -= count;
		}

		public void SetLength( int length ) {
			_Length = length;
		}

		public void TrimLeft() {
			while( _Length > 0 && char.IsWhiteSpace( _Text[ _Start ] ) ) {
				_Start++;
				_Length--;
			}
		}

		public void Trim() {
			TrimLeft();
			while( _Length > 0 && char.IsWhiteSpace( _Text[ _Start + _Length - 1 ] ) ) {
				_Length--;
			}
		}

		public string Substring( int start, int length ) {
			return _Text.Substring( _Start + start, length );
		}

		/// <summary>The whole text, regardless of the view.</summary>
		public string GetBaseString() {
			return _Text;
		}

		public override string ToString() {
			return _Text.Substring( _Start, _Length );
		}

		public int GetAbsolutePosition() {
			return _Position + _Start;
		}

		public int GetLinePosition() {
			return _LinePosition + _Start;
		}

		public int GetLineNumber() {
			return _Line;
		}

		public void PushView() {
			_Views.Push( new KeyValuePair<int, int>( _Start, _Length ) );
		}

		public void PopView() {
			var view = _Views.Pop();
			_Start = view.Key;
			_Length = view.Value;
		}

		/// <summary>The error message set by the lexer, or null if there is none.</summary>
		public string GetError() {
			return _Error;
		}

		public void SetError( string error ) {
			_Error = error;
		}

		/// <summary>Index of the character in the view, or -1.</summary>
		public int IndexOf( char c ) {
			var i = _Text.IndexOf( c, _Start, _Length );
			return i >= 0 ? i - _Start : -1;
		}

		/// <summary>Index of the first of the characters in the view, or the view length when there is none,
		/// so that "up to the next separator" takes the rest of the view.</summary>
		public int IndexOfAny( char[] chars ) {
			var i = _Text.IndexOfAny( chars, _Start, _Length );
			return i >= 0 ? i - _Start : _Length;
		}

		/// <summary>A token for the text of the view.</summary>
		public GeneralToken<string> ToGeneralToken() {
			return CreateSubstringToken( 0, _Length );
		}

		/// <summary>A token for a part of the view, with its positions.</summary>
		public GeneralToken<string> CreateSubstringToken( int start, int length ) {
			return TokenProvider.Create( GetAbsolutePosition() + start, _Line, length, GetLinePosition() + start, Substring( start, length ) );
		}
	}
}
