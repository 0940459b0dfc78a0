// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels): marks view models that host navigates between.
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels {
	public interface INavigation {
	}
}
