// Stand-in for the maker's messaging library (Zenlelio.WELVIREL.PiWeb.UI.Messaging): file dialog and long-running-method messages, answered by the view layer through their callbacks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging {
	/// <summary>Asks the view layer to let the user pick files; the callback gets the result, the files and the chosen filter index.</summary>
	public class OpenFileDialogMessage : IMessage {
		private readonly Action<bool?, string[], int> _Callback;

		public OpenFileDialogMessage(object sender, Action<bool?, string[], int> callback) {
			Sender = sender;
			_Callback = callback;
		}

		public OpenFileDialogMessage(object sender, Action<bool?, string[]> callback) : this(sender, (r, f, i) => callback?.Invoke(r, f)) { }

		public OpenFileDialogMessage(Action<bool?, string[]> callback) : this(null, callback) { }

		public object Sender { get; }
		public string Title { get; set; }
		public bool MultiSelect { get; set; }
		public IEnumerable<FileExtensionFilter> Filters { get; set; }

		public void ProcessCallback(bool? result, string[] fileNames, int filterIndex) {
			_Callback?.Invoke(result, fileNames, filterIndex);
		}
	}

	/// <summary>Asks the view layer to let the user choose a file to write; the callback gets the result and the file name.</summary>
	public class SaveFileDialogMessage : IMessage {
		public SaveFileDialogMessage(Action<bool?, string> callback) {
			Callback = callback;
		}

		public Action<bool?, string> Callback { get; }
		public string Title { get; set; }
		public string FileName { get; set; }
		public IEnumerable<FileExtensionFilter> Filters { get; set; }

		public void ProcessCallback(bool? result, string fileName) {
			Callback?.Invoke(result, fileName);
		}
	}

	/// <summary>Asks the view layer to run a method while it shows progress.</summary>
	public class DoLongRunningMethodMessage : IMessage {
		public DoLongRunningMethodMessage(Action<TaskNotifier, CancelEventArgs> method) {
			Method = method;
		}

		public Action<TaskNotifier, CancelEventArgs> Method { get; }
	}
}
