// Stand-in for the maker's UI controls library (Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea): the notifications a view shows in its notification area.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea {
	public enum NotificationType {
		Information,
		Warning,
		Error
	}

	/// <summary>A command offered with a notification or in a menu.</summary>
	public class CommandViewModel {
		public CommandViewModel(string text, ICommand action) {
			Text = text;
			Action = action;
		}

		public string Id { get; set; }
		public string Text { get; }
		public ICommand Action { get; }

		public override string ToString() {
			return Text;
		}
	}

	public class Notification {
		public Notification(NotificationType type, string message, bool canClose, bool autoHide, CommandViewModel[] commands) {
			Type = type;
			Message = message;
			CanClose = canClose;
			AutoHide = autoHide;
			Commands = commands ?? new CommandViewModel[0];
		}

		public NotificationType Type { get; }
		public string Message { get; }
		public bool CanClose { get; }
		public bool AutoHide { get; }
		public CommandViewModel[] Commands { get; }
	}

	/// <summary>The notifications shown, newest last.</summary>
	public class NotificationCollection : ObservableCollection<Notification> {
		public Notification Notification(NotificationType type, string message, bool canClose = true, params CommandViewModel[] commands) {
			var notification = new Notification(type, message, canClose, false, commands);
			Add(notification);
			return notification;
		}

		public Notification Error(string message, bool canClose = true, bool autoHide = false) {
			var notification = new Notification(NotificationType.Error, message, canClose, autoHide, null);
			Add(notification);
			return notification;
		}
	}
}
