// Stand-in for the maker's messaging library (Zenlelio.WELVIREL.PiWeb.UI.Messaging): the notifier a long-running method reports its progress to.
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging {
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
}
