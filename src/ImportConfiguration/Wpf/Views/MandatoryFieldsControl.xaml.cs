/*
 * Code-behind for a WPF user control whose only added logic is the bindable Boolean IsModifiable,
 * which is false by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for MandatoryFieldsControl.xaml</summary>
	public partial class MandatoryFieldsControl : UserControl
	{

		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
		  typeof(MandatoryFieldsControl), new PropertyMetadata(false));

		/// <summary>
		/// Keep this wrapper free of extra logic, because WPF bindings call SetValue directly and
		/// never pass through it.
		/// </summary>
		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}


		public MandatoryFieldsControl()
		{
			InitializeComponent();
		}
	}
}
