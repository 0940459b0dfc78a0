using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Chooses the part and characteristic attributes a merge updates (an AttributeFilterViewModel).</summary>
	public partial class AttributeFilterView : Window
	{
		public AttributeFilterView()
		{
			InitializeComponent();
		}
	}
}
