// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString): a text range in a parsed file.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString {
	/// <summary>
	/// A range of a parsed file: 0-based absolute character offset, length and 1-based line number.
	/// Enumerates itself, so one position can stand where a sequence of positions is expected.
	/// </summary>
	public class FilePositionInfo : IEnumerable<FilePositionInfo> {
		public FilePositionInfo( int positionStart, int length, int lineNumber ) {
			Start = positionStart;
			Length = length;
			LineNumber = lineNumber;
		}

		public int Start { get; }
		public int Length { get; }
		public int LineNumber { get; }

		public IEnumerator<FilePositionInfo> GetEnumerator() {
			yield return this;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override bool Equals( object obj ) {
			return obj is FilePositionInfo other && other.Start == Start && other.Length == Length && other.LineNumber == LineNumber;
		}

		public override int GetHashCode() {
			return ( Start * 397 ^ Length ) * 397 ^ LineNumber;
		}
	}
}
