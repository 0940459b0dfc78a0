using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.Views
{
	/// <summary>Lists the file names of an InvalidStringsViewModel under its title and message.</summary>
	public partial class InvalidStringsView : Window
	{
		public InvalidStringsView()
		{
			InitializeComponent();
		}
	}
}
