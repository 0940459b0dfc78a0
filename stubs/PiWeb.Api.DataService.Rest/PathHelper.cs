// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): paths from their string form.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	public static class PathHelper {
		/// <summary>
		/// A path of characteristics from "/"-separated names, e.g. "C1/X" or "/C1/X/"; a "\" escapes the next character
		/// (so "\/" is a slash within a name). Empty names are skipped.
		/// </summary>
		public static PathInformation String2CharPathInformation(string path) =>
			new PathInformation(SplitNames(path ?? "").Select(PathElement.Char));

		static IEnumerable<string> SplitNames(string path) {
			var name = new StringBuilder();
			for (var i = 0; i < path.Length; i++) {
				if (path[i] == '\\' && i + 1 < path.Length) {
					name.Append(path[++i]);
				}
				else if (path[i] == '/') {
					if (name.Length > 0) yield return name.ToString();
					name.Clear();
				}
				else {
					name.Append(path[i]);
				}
			}
			if (name.Length > 0) yield return name.ToString();
		}
	}
}
