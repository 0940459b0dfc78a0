/*
 * Code-behind that loads the layout and adds one bindable IsModifiable flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the Ins parser options (an InsParserOptionsViewModel).</summary>
	public partial class InsParserOptionsControl : UserControl
	{
		/// <summary>
		/// Registering as a dependency property makes the flag bindable; nameof keeps the name in
		/// step, and the default is false.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
			typeof(InsParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			// Bindings skip this wrapper and call SetValue directly.
			set { SetValue(IsModifiableProperty, value); }
		}

		public InsParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
