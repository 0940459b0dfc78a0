/*
 * Code-behind that loads the layout and exposes one bindable IsModifiable flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Chooses the encoding of the imported files (an EncodingParserOptionsViewModel).</summary>
	public partial class EncodingParserOptionsControl : UserControl
	{
		/// <summary>
		/// nameof ties the registered name to the wrapper; false applies until a host sets or binds
		/// it.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
			typeof(EncodingParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			// WPF writes bound values through SetValue, never through this setter.
			set { SetValue(IsModifiableProperty, value); }
		}

		public EncodingParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
