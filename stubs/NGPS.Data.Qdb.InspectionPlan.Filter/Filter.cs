// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter): which part of an inspection plan a filtering model shows.
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter {
	public class Filter {
		/// <summary>Only this entity, its ancestors and its descendants pass.</summary>
		public PathInformation Root { get; set; }
	}
}
