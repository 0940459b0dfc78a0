// Stand-in for the maker's messaging library (Zenlelio.WELVIREL.PiWeb.UI.Messaging): the messages view models send to the view layer, which answers through their callbacks.
using System;
using System.Windows;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging {
	/// <summary>Asks the view of the sender to close with the given dialog result.</summary>
	public class CloseViewMessage : IMessage {
		public CloseViewMessage(bool? dialogResult) {
			DialogResult = dialogResult;
		}

		public bool? DialogResult { get; }
	}

	/// <summary>Asks the view layer to show a view for <see cref="ViewModel"/>; the callback gets its dialog result.</summary>
	public class RequestViewMessage : IMessage {
		public RequestViewMessage(object viewModel, Action<bool?> callback = null, bool modal = true) {
			ViewModel = viewModel;
			Callback = callback;
			Modal = modal;
		}

		public object ViewModel { get; }
		public Action<bool?> Callback { get; }
		public bool Modal { get; }

		public void ProcessCallback(bool? result) {
			Callback?.Invoke(result);
		}
	}

	/// <summary>Asks the view layer to show a message box.</summary>
	public class DialogMessage : IMessage {
		public DialogMessage(string content, Action<MessageBoxResult> callback) {
			Content = content;
			Callback = callback;
		}

		public DialogMessage(object sender, string content, Action<MessageBoxResult> callback = null) : this(content, callback) {
			Sender = sender;
		}

		public object Sender { get; }
		public string Content { get; }
		public Action<MessageBoxResult> Callback { get; }
		public string Caption { get; set; }
		public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;
		public MessageBoxImage Icon { get; set; } = MessageBoxImage.None;

		public void ProcessCallback(MessageBoxResult result) {
			Callback?.Invoke(result);
		}
	}

	/// <summary>Asks the view to scroll the item into view.</summary>
	public class ScrollIntoViewMessage : IMessage {
		public ScrollIntoViewMessage(object item) {
			Item = item;
		}

		public object Item { get; }
	}

	/// <summary>Asks the view layer to show a Windows Forms dialog; the callback gets the form and its result.</summary>
	public class ShowWindowsFormMessage : IMessage {
		public ShowWindowsFormMessage(object sender, Form form, Action<Form, DialogResult> callback) {
			Sender = sender;
			Form = form;
			Callback = callback;
		}

		public object Sender { get; }
		public Form Form { get; }
		public Action<Form, DialogResult> Callback { get; }
	}
}
