// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString): a text with its places in the parsed file.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString {
	/// <summary>
	/// A text together with the file positions it was read from. Enumerating it gives its positions.
	/// </summary>
	public interface IPositionalString : IEnumerable<FilePositionInfo> {
		string GetValue();

		List<FilePositionInfo> GetAbsoluteFilePositions();
	}
}
