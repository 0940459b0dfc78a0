using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Asks for the text of a header variable (a CreateHeaderVarViewModel).</summary>
	public partial class CreateHeaderVarView : Window
	{
		public CreateHeaderVarView()
		{
			InitializeComponent();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
