// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the common parent of a set of paths (the import log's domain).
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	public static class PathInformationExtensions {
		/// <summary>The longest path all the paths start with; null when there are none.</summary>
		public static PathInformation FindCommonParent(this IEnumerable<PathInformation> paths) {
			var list = paths.Where(p => p != null).ToList();
			if (list.Count == 0)
				return null;
			var common = list[0].ToList();
			foreach (var path in list.Skip(1)) {
				var count = 0;
				while (count < common.Count && count < path.Count && common[count].Equals(path[count]))
					count++;
				common = common.Take(count).ToList();
			}
			return new PathInformation(common);
		}

		/// <summary>The deepest part all the paths lie in or below; null when there are none.</summary>
		public static PathInformation FindCommonParentPart(this IEnumerable<PathInformation> paths) {
			var common = paths.FindCommonParent();
			return common == null ? null : new PathInformation(common.TakeWhile(e => e.Type == InspectionPlanEntity.Part));
		}
	}
}
