using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the attribute and value of one fallback value (an AttributeFallbackValueChangeViewModel).</summary>
	public partial class AttributeFallbackValueChangeView : Window
	{
		public AttributeFallbackValueChangeView()
		{
			InitializeComponent();
		}
	}
}
