/*
 * Code-behind for a WPF user control that loads its XAML layout and adds a bindable Boolean,
 * IsModifiable, which is false by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for QdbImageParserOptionsControl.xaml</summary>
	public partial class QdbImageParserOptionsControl : UserControl
	{
		/// <summary>
		/// PropertyMetadata(false) sets the value that GetValue returns whenever no local value,
		/// style or binding supplies one.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
		  typeof(QdbImageParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		public QdbImageParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
