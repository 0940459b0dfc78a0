/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes IsModifiable, a
 * Boolean dependency property that defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for MetrologParserOptionsControl.xaml</summary>
	public partial class MetrologParserOptionsControl : UserControl
	{
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
		  typeof(MetrologParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}
		/// <summary>
		/// InitializeComponent is generated from the XAML, and the named elements in the markup
		/// stay null until it runs.
		/// </summary>
		public MetrologParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
