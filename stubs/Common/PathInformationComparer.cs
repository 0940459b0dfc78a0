// Stand-in for the maker's path comparer (top-level namespace Common): compares inspection-plan paths by value.
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Common {
	public sealed class PathInformationComparer : IEqualityComparer<PathInformation> {
		public static readonly PathInformationComparer Default = new PathInformationComparer();

		public bool Equals(PathInformation x, PathInformation y) => x == y;

		public int GetHashCode(PathInformation path) => path?.GetHashCode() ?? 0;
	}
}
