// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Controls.ViewModels): the dialog in which the user confirms the change comment of a versioned write.
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels {
	public class ChangeLogViewModel : ViewModelBase {
		public ChangeLogViewModel(VersionInfo versionInfo, bool isReadOnly) {
			VersionInfo = versionInfo;
			IsReadOnly = isReadOnly;
		}

		public VersionInfo VersionInfo { get; }
		public bool IsReadOnly { get; }
		public string Comment => VersionInfo?.Comment;
	}
}
