using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Lists the attribute fallback values (an AttributeFallbackValuesViewModel).</summary>
	public partial class AttributeFallbackValuesControl : UserControl
	{
		public AttributeFallbackValuesControl()
		{
			InitializeComponent();
		}
	}
}
