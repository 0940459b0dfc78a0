// Stand-in for the maker's messaging library (Zenlelio.WELVIREL.PiWeb.UI.Messaging): MvvmLight's messenger plus view requests.
namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging {
	/// <summary>Marker of the messages view models send to their views.</summary>
	public interface IMessage { }

	public interface IMessenger : GalaSoft.MvvmLight.Messaging.IMessenger {
		/// <summary>Asks the registered view layer to show a view for the view model; returns its dialog result (null when none answered).</summary>
		bool? RequestView(object viewModel, bool modal = true);
	}

	public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger, IMessenger {
		private static Messenger _Default;

		public new static Messenger Default => _Default ?? (_Default = new Messenger());

		public bool? RequestView(object viewModel, bool modal = true) {
			bool? result = null;
			Send(new RequestViewMessage(viewModel, r => result = r, modal));
			return result;
		}
	}
}
