/*
 * Code-behind for a WPF user control that holds no logic beyond loading its XAML-defined layout in
 * the constructor.
 */
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for MergeOptionsView.xaml</summary>
	public partial class MergeOptionsView : UserControl
	{
		public MergeOptionsView()
		{
			this.InitializeComponent();
		}
	}
}
