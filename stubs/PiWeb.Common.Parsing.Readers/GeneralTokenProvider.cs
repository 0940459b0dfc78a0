// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers): factories of tokens, with or without positions.
namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers {
	/// <summary>
	/// Makes tokens. <see cref="CompleteGeneralTokenProvider"/> gives them file positions,
	/// <see cref="ValueOnlyGeneralTokenProvider"/> does not.
	/// </summary>
	public abstract class GeneralTokenProvider {
		public abstract GeneralToken<T> Create<T>( int position, int line, int length, int linePosition, T value );

		/// <summary>A token for a value that has no place in the input.</summary>
		public GeneralToken<T> Create<T>( T value ) {
			return new ValueOnlyGeneralToken<T>( 0, 0, 0, 0, value, this );
		}

		public GeneralToken<TNew> CreateWithNewValueFrom<TOld, TNew>( GeneralToken<TOld> token, TNew value ) {
			if( token is ValueOnlyGeneralToken<TOld> )
				return new ValueOnlyGeneralToken<TNew>( token.Position, token.Line, token.Length, token.LinePosition, value, this );
			return Create( token.Position, token.Line, token.Length, token.LinePosition, value );
		}

		/// <summary>Token texts are not pooled in this stand-in, so there is nothing to release.</summary>
		public void ClearInternStringCache() {
		}
	}

	public class CompleteGeneralTokenProvider : GeneralTokenProvider {
		public static CompleteGeneralTokenProvider Instance { get; } = new CompleteGeneralTokenProvider();

		public override GeneralToken<T> Create<T>( int position, int line, int length, int linePosition, T value ) {
			return new GeneralToken<T>( position, line, length, linePosition, value, this );
		}
	}

	/// <summary>
	/// Makes tokens without file positions (nothing to highlight); they keep line and offsets for
	/// messages.
	/// </summary>
	public class ValueOnlyGeneralTokenProvider : GeneralTokenProvider {
		public static ValueOnlyGeneralTokenProvider Instance { get; } = new ValueOnlyGeneralTokenProvider();

		public override GeneralToken<T> Create<T>( int position, int line, int length, int linePosition, T value ) {
			return new ValueOnlyGeneralToken<T>( position, line, length, linePosition, value, this );
		}
	}
}
