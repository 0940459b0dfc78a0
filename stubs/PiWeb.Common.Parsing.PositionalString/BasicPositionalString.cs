// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString): a plain text with file positions.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString {
	/// <summary>
	/// A text and the file positions it came from. Equality and hash go by the text.
	/// </summary>
	public class BasicPositionalString : IPositionalString {
		private readonly string _Value;
		private readonly List<FilePositionInfo> _Positions = new List<FilePositionInfo>();

		public BasicPositionalString() : this( string.Empty ) {
		}

		public BasicPositionalString( string value ) {
			_Value = value;
		}

		public BasicPositionalString( string value, FilePositionInfo position ) : this( value ) {
			if( position != null )
				_Positions.Add( position );
		}

		/// <summary>
		/// Copies the given positions; an <see cref="IPositionalString"/> passed here gives its own.
		/// </summary>
		public BasicPositionalString( string value, IEnumerable<FilePositionInfo> positions ) : this( value ) {
			AddPositions( positions );
		}

		public void AddPosition( FilePositionInfo position ) {
			if( position != null )
				_Positions.Add( position );
		}

		public void AddPositions( IEnumerable<FilePositionInfo> positions ) {
			if( positions == null ) return;
			foreach( var position in positions ) {
				AddPosition( position );
			}
		}

		public string GetValue() {
			return _Value;
		}

		public List<FilePositionInfo> GetAbsoluteFilePositions() {
			return _Positions;
		}

		public IEnumerator<FilePositionInfo> GetEnumerator() {
			return _Positions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override bool Equals( object obj ) {
			return obj is BasicPositionalString other && string.Equals( other._Value, _Value );
		}

		public override int GetHashCode() {
			return _Value?.GetHashCode() ?? 0;
		}

		public override string ToString() {
			return _Value;
		}
	}
}
