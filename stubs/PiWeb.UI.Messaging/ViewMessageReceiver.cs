// Stand-in for the maker's messaging library (Zenlelio.WELVIREL.PiWeb.UI.Messaging): the view side of a messenger, which shows the views and dialogs view models ask for and answers through the messages' callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging {
	/// <summary>Answers, for a view, the messages its view models send on a messenger.</summary>
	public static class ViewMessageReceiver {
		/// <summary>
		/// Answers view requests, file dialogs, message boxes and scroll requests sent on the messenger, with the view's window
		/// as owner, until <c>messenger.Unregister(view)</c>.
		/// </summary>
		public static void Attach(GalaSoft.MvvmLight.Messaging.IMessenger messenger, FrameworkElement view) {
			messenger.Register<RequestViewMessage>(view, message => ShowView(message, view), true);
			messenger.Register<OpenFileDialogMessage>(view, message => {
				var dialog = new OpenFileDialog { Title = message.Title, Multiselect = message.MultiSelect, Filter = string.Join("|", message.Filters ?? Enumerable.Empty<FileExtensionFilter>()) };
				var result = dialog.ShowDialog(Window.GetWindow(view));
				message.ProcessCallback(result, dialog.FileNames, dialog.FilterIndex - 1);
			}, true);
			messenger.Register<DialogMessage>(view, message => message.ProcessCallback(MessageBox.Show(message.Content, message.Caption ?? "", message.Button, message.Icon)), true);
			messenger.Register<ScrollIntoViewMessage>(view, message => Descendants(view).OfType<DataGrid>().FirstOrDefault(grid => grid.Items.Contains(message.Item))?.ScrollIntoView(message.Item), true);
		}

		/// <summary>Until the window closes, a close request on the view model's <c>Messenger</c> closes the (modally shown) window with its dialog result.</summary>
		public static void AttachClose(object viewModel, Window window) {
			if (!(viewModel?.GetType().GetProperty("Messenger")?.GetValue(viewModel) is GalaSoft.MvvmLight.Messaging.IMessenger messenger))
				return;
			messenger.Register<CloseViewMessage>(window, message => window.DialogResult = message.DialogResult, true);
			window.Closed += (sender, e) => messenger.Unregister<CloseViewMessage>(window);
		}

		/// <summary>
		/// Shows the requested view model modally in the view beside it in its assembly (<c>X.ViewModels.FooViewModel</c>, or <c>X.Viewmodels</c>, in
		/// <c>X.Views.FooView</c>, <c>FooWindow</c> or <c>FooControl</c>; a control in a new window) and hands the dialog
		/// result to the callback; a view model without such a view is left unanswered. The window's owner is the attached
		/// view's window, or the Windows Forms window hosting the attached view.
		/// </summary>
		private static void ShowView(RequestViewMessage message, FrameworkElement attachedView) {
			var type = message.ViewModel.GetType();
			var name = Regex.Replace(type.Namespace, @"\.View[Mm]odels\b", ".Views") + "." + type.Name.Replace("ViewModel", "");
			var viewType = new[] { "View", "Window", "Control" }.Select(suffix => type.Assembly.GetType(name + suffix)).FirstOrDefault(t => t != null);
			if (viewType == null)
				return;
			var view = (FrameworkElement)Activator.CreateInstance(viewType);
			var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
			window.DataContext = message.ViewModel;
			if (Window.GetWindow(attachedView) != null)
				window.Owner = Window.GetWindow(attachedView);
			else if (PresentationSource.FromVisual(attachedView) is HwndSource source)
				new WindowInteropHelper(window).Owner = source.Handle;
			AttachClose(message.ViewModel, window);
			message.ProcessCallback(window.ShowDialog());
		}

		private static IEnumerable<DependencyObject> Descendants(DependencyObject parent) {
			foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>()) {
				yield return child;
				foreach (var descendant in Descendants(child))
					yield return descendant;
			}
		}
	}
}
