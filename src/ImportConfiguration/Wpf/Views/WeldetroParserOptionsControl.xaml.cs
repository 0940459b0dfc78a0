/*
 * Code-behind for a WPF user control that loads its XAML layout and registers IsModifiable, a
 * Boolean dependency property that defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for WeldetroParserOptionsControl.xaml</summary>
	public partial class WeldetroParserOptionsControl : UserControl
	{
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
		  typeof(WeldetroParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		/// <summary>
		/// Controls named in the XAML can be used only after InitializeComponent has run, so any
		/// new setup belongs after this call.
		/// </summary>
		public WeldetroParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
