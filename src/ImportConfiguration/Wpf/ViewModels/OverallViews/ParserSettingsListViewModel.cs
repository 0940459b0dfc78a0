using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	/// <summary>
	/// Class ParserSettingsListViewModel
	/// </summary>
	public class ParserSettingsListViewModel : ViewModelBase<AbstractParserSettingsViewModel>
	{
		#region Fields

		/// <summary>
		/// The selected setting
		/// </summary>
		private ParserSettingGroup _SelectedSetting;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ParserSettingsListViewModel" /> class.
		/// </summary>
		/// <param name="model">The settings view model.</param>
		/// <param name="messenger">An instance of IMessenger which will be used for communication, or null.</param>
		public ParserSettingsListViewModel(AbstractParserSettingsViewModel model, IMessenger messenger = null) : base(model, messenger)
		{
			// The group already flagged as selected wins; otherwise the first one, or null when
			// there are no groups.
			SelectedSetting = ParserSettings.FirstOrDefault(group => group.IsSelected) ?? ParserSettings.FirstOrDefault();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the parser settings.
		/// </summary>
		/// <value>The parser settings.</value>
		public List<ParserSettingGroup> ParserSettings
		{
			get { return Model?.Groups ?? new List<ParserSettingGroup>(); }
		}

		/// <summary>
		/// Gets or sets the selected setting.
		/// </summary>
		/// <value>The selected setting.</value>
		public ParserSettingGroup SelectedSetting
		{
			get { return _SelectedSetting; }
			set
			{
				// Keeps exactly one group flagged: the old one is cleared before the new one is
				// set.
				if (_SelectedSetting != null)
				{
					_SelectedSetting.IsSelected = false;
				}

				if (value != null)
				{
					value.IsSelected = true;
				}

				// The flags are changed even when value equals the current one, so reselecting
				// keeps it flagged.
				Set(ref _SelectedSetting, value);
			}
		}

		/// <summary>
		/// Updates the ui.
		/// </summary>
		public void UpdateUi()
		{
			// Groups can change inside the model without notice, so the list and selection are
			// refreshed together.
			RaisePropertyChanged("ParserSettings");
			RaisePropertyChanged("SelectedSetting");
		}

		/// <summary>
		/// Gets a value indicating whether this instance has parser settings.
		/// </summary>
		/// <value><c>true</c> if this instance has parser settings; otherwise, <c>false</c>.</value>
		public bool HasParserSettings
		{
			get { return ParserSettings.Any(); }
		}

		#endregion
	}
}
