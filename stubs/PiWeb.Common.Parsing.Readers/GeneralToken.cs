// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): a parsed value with its place in the input.
using System.Collections;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// A value read from a text, with its 0-based line, 0-based position in that line, 0-based absolute
	/// character offset and length. Made by a <see cref="GeneralTokenProvider"/>.
	/// </summary>
	public class GeneralToken<T> : IPositionalString {
		/// <summary>A token without position holding default(T), for "not present".</summary>
		public static readonly GeneralToken<T> Default = new ValueOnlyGeneralToken<T>( default( T ) );

		private List<FilePositionInfo> _Positions;

		internal GeneralToken( int position, int line, int length, int linePosition, T value, GeneralTokenProvider tokenProvider ) {
			Position = position;
			Line = line;
			Length = length;
			LinePosition = linePosition;
			Value = value;
			TokenProvider = tokenProvider;
		}

		public T Value { get; }
		public int Line { get; }
		public int LinePosition { get; }
		public int Position { get; }
		public int Length { get; }
		public GeneralTokenProvider TokenProvider { get; }

		public GeneralToken<TNew> CreateWithNewValueFrom<TNew>( TNew value ) {
			return TokenProvider.CreateWithNewValueFrom( this, value );
		}

		public string GetValue() {
			return Value?.ToString();
		}

		/// <summary>
		/// The token's place (line 1-based); the same list on every call, so positions added to it stay.
		/// </summary>
		public List<FilePositionInfo> GetAbsoluteFilePositions() {
			return _Positions ?? ( _Positions = CreatePositions() );
		}

		protected virtual List<FilePositionInfo> CreatePositions() {
			return new List<FilePositionInfo> { new FilePositionInfo( Position, Length, Line + 1 ) };
		}

		public IEnumerator<FilePositionInfo> GetEnumerator() {
			return GetAbsoluteFilePositions().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override int GetHashCode() {
			return Value?.GetHashCode() ?? 0;
		}

		public override string ToString() {
			return GetValue();
		}
	}

	/// <summary>
	/// A token without file positions (<see cref="GetAbsoluteFilePositions"/> is empty). Made from a
	/// value alone, its line and offsets are 0; made by <see cref="ValueOnlyGeneralTokenProvider"/>, it
	/// still knows its line and offsets for messages. Its provider is the one that made it, so tokens
	/// lexed from it keep positions when that provider does.
	/// </summary>
	public class ValueOnlyGeneralToken<T> : GeneralToken<T> {
		public ValueOnlyGeneralToken( T value ) : this( 0, 0, 0, 0, value, ValueOnlyGeneralTokenProvider.Instance ) {
		}

		internal ValueOnlyGeneralToken( int position, int line, int length, int linePosition, T value, GeneralTokenProvider tokenProvider )
			: base( position, line, length, linePosition, value, tokenProvider ) {
		}

		protected override List<FilePositionInfo> CreatePositions() {
			return new List<FilePositionInfo>();
		}
	}
}
