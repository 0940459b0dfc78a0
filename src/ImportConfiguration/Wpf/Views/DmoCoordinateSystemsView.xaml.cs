using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the DMO coordinate system settings as text (a DmoCoordinateSystemsViewModel).</summary>
	public partial class DmoCoordinateSystemsView : Window
	{
		public DmoCoordinateSystemsView()
		{
			InitializeComponent();
		}
	}
}
