/*
 * Code-behind that loads the layout and adds a bindable IsModifiable flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the extended parser options (an ExtendedParserOptionsViewModel).</summary>
	public partial class ExtendedParserOptionsControl : UserControl
	{
		/// <summary>
		/// The dependency property makes the flag bindable; nameof keeps its name matched, and the
		/// default is false.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
			typeof(ExtendedParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			// Extra logic here would not run for values set by bindings.
			set { SetValue(IsModifiableProperty, value); }
		}

		public ExtendedParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
