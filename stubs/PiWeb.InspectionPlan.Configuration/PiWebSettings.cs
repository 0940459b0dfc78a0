// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration): the host's display settings, passed through to the import views.
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration {
	public class PiWebSettings {
	}
}
