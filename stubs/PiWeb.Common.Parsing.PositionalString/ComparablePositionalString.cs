// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString): base of positional strings compared by text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString {
	/// <summary>
	/// A positional string that equals and hashes by its text (ordinal).
	/// </summary>
	public abstract class ComparablePositionalString : IPositionalString {
		public abstract string GetValue();

		public abstract List<FilePositionInfo> GetAbsoluteFilePositions();

		public IEnumerator<FilePositionInfo> GetEnumerator() {
			return ( GetAbsoluteFilePositions() ?? Enumerable.Empty<FilePositionInfo>() ).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override bool Equals( object obj ) {
			return obj is ComparablePositionalString other && string.Equals( GetValue(), other.GetValue(), StringComparison.Ordinal );
		}

		public override int GetHashCode() {
			return GetValue()?.GetHashCode() ?? 0;
		}
	}
}
