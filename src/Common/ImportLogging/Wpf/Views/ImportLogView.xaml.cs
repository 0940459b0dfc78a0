using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.Views
{
	/// <summary>Lists the entries of an import log with the text of the selected one (an ImportLogViewModel).</summary>
	public partial class ImportLogView : UserControl
	{
		public ImportLogView()
		{
			InitializeComponent();
		}
	}
}
