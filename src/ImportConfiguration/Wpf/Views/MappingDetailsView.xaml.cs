/*
 * Code-behind for a WPF user control that holds no logic beyond loading its XAML-defined layout in
 * the constructor.
 */
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for MappingDetailsView.xaml</summary>
	public partial class MappingDetailsView : UserControl
	{
		public MappingDetailsView()
		{
			this.InitializeComponent();
		}
	}
}
