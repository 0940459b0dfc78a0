using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
	/// <summary>
	/// The toolbar above a format's settings screen: it names the format being edited.
	/// </summary>
	public class ParserSettingsToolbarViewModel : ViewModelBase<ImportFormatViewModel>
	{
		public ParserSettingsToolbarViewModel(ImportFormatViewModel model, string title) : base(model)
		{
			Title = title;
		}

		public string Title { get; }
	}
}
