// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService): settings that don't change while a view is open.
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService {
	public class StaticSettingsService {
		public StaticSettingsService(PiWebSettings settings) {
			Settings = settings;
		}

		public PiWebSettings Settings { get; }
	}
}
