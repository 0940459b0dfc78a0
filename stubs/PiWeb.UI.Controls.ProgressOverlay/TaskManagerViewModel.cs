// Stand-in for the maker's UI controls library (Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay): runs background work while a progress overlay is shown.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay {
	public enum ProgressMode {
		/// <summary>Shows the progress as a fraction.</summary>
		Percent,

		/// <summary>Shows only that work is going on.</summary>
		Beat
	}

	/// <summary>The notifier of one task; messages are also passed on to the notifiers it is attached to.</summary>
	public class TaskNotifier : Notifier {
		private readonly List<INotifier> _Attached = new List<INotifier>();

		public ProgressMode ProgressMode { get; set; }

		public void AttachTo(INotifier notifier) {
			if (notifier != null)
				_Attached.Add(notifier);
		}

		public void DetachFrom(INotifier notifier) {
			_Attached.Remove(notifier);
		}

		public override void SendMessage(string message) {
			base.SendMessage(message);
			foreach (var notifier in _Attached)
				notifier.SendMessage(message);
		}
	}

	/// <summary>Runs a task and, while it runs, is busy with its message and notifier.</summary>
	public class TaskManagerViewModel : ViewModelBase {
		private bool _IsBusy;
		private string _Message;
		private TaskNotifier _Notifier;

		public bool IsBusy {
			get => _IsBusy;
			private set => Set(ref _IsBusy, value);
		}

		public string Message {
			get => _Message;
			private set => Set(ref _Message, value);
		}

		public TaskNotifier Notifier {
			get => _Notifier;
			private set => Set(ref _Notifier, value);
		}

		public async Task<T> RunWithoutCancellation<T>(Func<TaskNotifier, Task<T>> work, string message) {
			T result = default(T);
			await RunWithoutCancellation(async notifier => result = await work(notifier), message);
			return result;
		}

		public async Task RunWithoutCancellation(Func<TaskNotifier, Task> work, string message) {
			var notifier = new TaskNotifier();
			Notifier = notifier;
			Message = message;
			IsBusy = true;
			try {
				await work(notifier);
			} finally {
				IsBusy = false;
				Notifier = null;
			}
		}
	}
}
