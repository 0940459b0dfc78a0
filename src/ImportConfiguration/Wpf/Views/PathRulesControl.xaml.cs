/*
 * Code-behind for a WPF user control whose constructor only loads the markup from the matching
 * XAML file.
 */
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for PathRulesControl.xaml</summary>
	public partial class PathRulesControl : UserControl
	{
		public PathRulesControl()
		{
			InitializeComponent();
		}
	}
}
