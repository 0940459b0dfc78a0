/*
 * A WPF user control that turns a click into one of several commands held in the CommandsSource
 * dependency property. OnClick either runs a single command directly, when SkipSelectionForOneItem
 * is set, or opens the "MorePrefsMenu" context menu listing every command below _LinkLabel.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.Components
{
	public partial class MultiCommandControl : UserControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register( nameof( Text ), typeof( string ), typeof( MultiCommandControl ), new PropertyMetadata( string.Empty ) );
		public static readonly DependencyProperty CommandsSourceProperty = DependencyProperty.Register( nameof( CommandsSource ), typeof( System.Collections.Generic.IEnumerable<Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.CommandViewModel> ), typeof( MultiCommandControl ), new PropertyMetadata( null ) );
		/// <summary>
		/// Defaults to false, so a single command still opens the menu unless this is turned on.
		/// </summary>
		public static readonly DependencyProperty SkipSelectionForOneItemProperty = DependencyProperty.Register( nameof( SkipSelectionForOneItem ), typeof( bool ), typeof( MultiCommandControl ), new PropertyMetadata( false ) );

		#endregion

		public MultiCommandControl()
		{
			this.InitializeComponent();
		}

		public string Text
		{
			get
			{
				return (string)GetValue( TextProperty );
			}
			set
			{
				SetValue( TextProperty, value );
			}
		}

		public System.Collections.Generic.IEnumerable<Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.CommandViewModel> CommandsSource
		{
			get
			{
				return (System.Collections.Generic.IEnumerable<Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.CommandViewModel>)GetValue( CommandsSourceProperty );
			}
			set
			{
				SetValue( CommandsSourceProperty, value );
			}
		}

		public bool SkipSelectionForOneItem
		{
			get
			{
				return (bool)GetValue( SkipSelectionForOneItemProperty );
			}
			set
			{
				SetValue( SkipSelectionForOneItemProperty, value );
			}
		}

		private void OnClick( object sender, RoutedEventArgs e )
		{
			if( CommandsSource == null )
				return;

			// CommandsSource is enumerated here and again by FirstOrDefault, so a lazily built
			// sequence is evaluated twice.
			var count = CommandsSource.Count();
			var firstCommand = CommandsSource.FirstOrDefault();

			if( count == 0 )
				return;

			// With one command and the flag true, that command runs without a menu; with one
			// command and the flag false, or two or more commands, the menu opens.
			if( count == 1 && SkipSelectionForOneItem )
			{
				var onlyCommand = firstCommand;
				// If CanExecute returns false, the click does nothing and no menu is shown.
				if( onlyCommand.Action.CanExecute( null ) )
					onlyCommand.Action.Execute( null );
			}
			else
			{
				var menu = (ContextMenu)FindResource( "MorePrefsMenu" );
				if( (object)menu != null )
				{
					// The items are rebound on every click, so the menu always reflects the
					// current CommandsSource.
					menu.ItemsSource = CommandsSource;
					menu.Placement = PlacementMode.Bottom;
					// Places the menu 3 units below the bottom edge of the label.
					menu.VerticalOffset = 3;
					menu.PlacementTarget = _LinkLabel;
					menu.IsOpen = true;
				}
			}
		}
	}
}
