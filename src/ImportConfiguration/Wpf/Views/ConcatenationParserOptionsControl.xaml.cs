/*
 * Code-behind that only loads the control's XAML layout and holds no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the concatenation options (a ConcatenationViewModel).</summary>
	public partial class ConcatenationParserOptionsControl : UserControl
	{
		public ConcatenationParserOptionsControl()
		{
			// Builds the control's content from the markup.
			InitializeComponent();
		}
	}
}
