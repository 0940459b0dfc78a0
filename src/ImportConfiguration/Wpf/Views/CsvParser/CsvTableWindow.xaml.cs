using System.Windows;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views.CsvParser
{
	/// <summary>Shows a parsed CSV file as a table (a CsvTableViewModel).</summary>
	public partial class CsvTableWindow : Window
	{
		public CsvTableWindow()
		{
			InitializeComponent();
		}
	}
}
