// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Controls.Views): the window showing a ChangeLogViewModel's change comment, to be confirmed (OK) or refused (Cancel).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Controls.Views {
	public class ChangeLogView : Window {
		public ChangeLogView() {
			Title = "Change comment";
			Width = 400;
			Height = 250;
			var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
			ok.Click += (sender, e) => DialogResult = true;
			var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			buttons.Children.Add(ok);
			buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) });
			var comment = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(4) };
			comment.SetBinding(TextBox.TextProperty, new Binding(nameof(ChangeLogViewModel.Comment)) { Mode = BindingMode.OneWay });
			var panel = new DockPanel();
			DockPanel.SetDock(buttons, Dock.Bottom);
			panel.Children.Add(buttons);
			panel.Children.Add(comment);
			Content = panel;
		}
	}
}
