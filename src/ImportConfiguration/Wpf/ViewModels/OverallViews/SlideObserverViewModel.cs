using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	/// <summary>
	/// Tells which slide of the import configuration is shown: the format list or the settings
	/// of one format.
	/// </summary>
	public class SlideObserverViewModel : ViewModelBase
	{
		private readonly ImportConfigurationViewModel _Owner;
		private bool _ShowParserSettings;

		public SlideObserverViewModel(ImportConfigurationViewModel owner)
		{
			_Owner = owner;
		}

		public bool ShowParserSettings
		{
			get => _ShowParserSettings;
			private set
			{
				if (Set(ref _ShowParserSettings, value))
					RaisePropertyChanged(nameof(ShowFormatList));
			}
		}

		public bool ShowFormatList => !_ShowParserSettings;

		/// <summary>Opens the settings of the format.</summary>
		public void DisplayParserSettings(ImportFormatViewModel format)
		{
			_Owner.ShowParserSettings(format);
			ShowParserSettings = true;
		}

		/// <summary>Goes back to the format list, unless the user cancels over pending changes.</summary>
		public void DisplayFormatList()
		{
			if (_Owner.ShowMainView())
				ShowParserSettings = false;
		}
	}
}
