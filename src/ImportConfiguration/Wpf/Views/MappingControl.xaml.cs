/*
 * Code-behind for a WPF user control whose constructor only loads the markup from the matching
 * XAML file.
 */
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for MappingControl.xaml</summary>
	public partial class MappingControl : UserControl
	{
		public MappingControl()
		{
			this.InitializeComponent();
		}
	}
}
