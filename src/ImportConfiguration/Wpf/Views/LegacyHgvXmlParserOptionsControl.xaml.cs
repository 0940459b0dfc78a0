/*
 * Code-behind for a WPF user control that loads its XAML layout and registers a Boolean dependency
 * property, IsModifiable, which stays false unless a host sets or binds it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>Interaction logic for LegacyHgvXmlParserOptionsControl.xaml</summary>
	public partial class LegacyHgvXmlParserOptionsControl : UserControl
	{
		/// <summary>
		/// This class is registered as the owner, so the same property name can also be registered
		/// on the other option controls without a clash.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(bool),
		  typeof(LegacyHgvXmlParserOptionsControl), new PropertyMetadata(false));

		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		public LegacyHgvXmlParserOptionsControl()
		{
			InitializeComponent();
		}
	}
}
