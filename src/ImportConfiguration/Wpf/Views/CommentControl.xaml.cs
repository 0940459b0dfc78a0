using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the comment of the import options (a CommentViewModel).</summary>
	public partial class CommentControl : UserControl
	{
		public CommentControl()
		{
			InitializeComponent();
		}
	}
}
