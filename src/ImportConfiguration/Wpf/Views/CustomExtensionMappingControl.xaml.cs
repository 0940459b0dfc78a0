/*
 * Code-behind that loads the layout and exposes one bindable IsModifiable flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Edits the extension mapping table (a CustomExtensionMappingViewModel).</summary>
	public partial class CustomExtensionMappingControl : UserControl
	{
		/// <summary>
		/// nameof keeps the registered name equal to the wrapper's; the flag starts as false.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
			typeof(CustomExtensionMappingControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			// WPF bindings call SetValue directly, so logic added here would be skipped.
			set { SetValue(IsModifiableProperty, value); }
		}

		public CustomExtensionMappingControl()
		{
			InitializeComponent();
		}
	}
}
