/*
 * Code-behind for a WPF window whose constructor only loads the content defined in its XAML.
 */
using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	public partial class InspectionPlanItemDetailWindow : Window
	{
		public InspectionPlanItemDetailWindow()
		{
			InitializeComponent();
		}
	}
}
