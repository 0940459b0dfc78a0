/*
 * Code-behind that loads the layout and exposes a single bindable IsModifiable flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the name truncation options (a TruncationParserOptionsViewModel).</summary>
	public partial class TruncationParserOptionsControl : UserControl
	{
		/// <summary>
		/// nameof keeps the registered name equal to the wrapper's; the flag defaults to false.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
			typeof(TruncationParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			// WPF bindings call SetValue directly, so logic added here would be skipped.
			set { SetValue(IsModifiableProperty, value); }
		}

		public TruncationParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
