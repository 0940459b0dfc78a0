using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>
	/// Interaction logic for ScriptModulesControl.xaml
	/// </summary>
	public partial class ScriptModulesControl : UserControl
	{
		private ScriptModulesFragment _ScriptModulesFragment;

		public ScriptModulesControl()
		{
			InitializeComponent();

			// Assigning null through the property runs the setter, so the control starts with an
			// empty fragment and never exposes null.
			ScriptModulesFragment = null;
		}

		/// <summary>
		/// ScriptModulesFragment, which simplifies generating, reading and modifying import rules
		/// <para>The current values are being loaded and written directly</para>
		/// </summary>
		public ScriptModulesFragment ScriptModulesFragment
		{
			get { return _ScriptModulesFragment; }
			set
			{
				// In order to keep things simple, the ScriptModulesFragment is always initialized
				_ScriptModulesFragment = value ?? new ScriptModulesFragment();
				// Runs on every assignment, including the one in the constructor.
				UpdateGUIState();
			}
		}

		/// <summary>
		/// Determines whether the user is able to modify rules
		/// </summary>
		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		/// <summary>
		/// Dependency property of the IsModifiable property.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty =
			DependencyProperty.Register("IsModifiable", typeof(bool), typeof(ScriptModulesControl), new PropertyMetadata(false));

		#region Gui Logic

		private void UpdateGUIState()
		{
		}

		private void OnImportOptionsChanged()
		{
			// Bubbles up as a routed event, so any ancestor can react to a user edit without
			// holding a reference to this control.
			RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
		}

		#endregion Gui Logic
	}
}
