using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the CSV parser options (a CsvParserOptionsViewModel).</summary>
	public partial class CsvParserOptionsControl : UserControl
	{
		public CsvParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
