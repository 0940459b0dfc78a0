/*
 * Code-behind for a WPF user control that loads its XAML layout and adds one bindable Boolean
 * property, IsModifiable, which defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for InlParserOptionsControl.xaml</summary>
	public partial class InlParserOptionsControl : UserControl
	{
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
	  typeof(InlParserOptionsControl), new PropertyMetadata(false));

		/// <summary>
		/// A wrapper over the dependency property store. Bindings and styles set the value
		/// directly, so they never run this setter.
		/// </summary>
		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		public InlParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
