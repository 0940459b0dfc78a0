// Stand-in for the maker's UI controls library (Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay): runs background work while a progress overlay is shown.
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay {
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
