// Stand-in for the maker's MVVM library (Zenlelio.WELVIREL.PiWeb.UI.Mvvm): view-model bases on top of MvvmLight's ViewModelBase, with the maker's messenger.
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm {
	/// <summary>A view model that talks to its views through a <see cref="IMessenger"/>.</summary>
	public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase {
		/// <param name="messenger">the messenger; null for <see cref="Messenger.Default"/></param>
		protected ViewModelBase(IMessenger messenger = null) : base(messenger ?? Messenger.Default) { }

		protected new IMessenger MessengerInstance {
			get => (IMessenger)base.MessengerInstance;
			set => base.MessengerInstance = value;
		}
	}

	/// <summary>A view model over a model object.</summary>
	public abstract class ViewModelBase<T> : ViewModelBase {
		protected ViewModelBase(T model, IMessenger messenger = null) : base(messenger) {
			Model = model;
		}

		public T Model { get; }
	}
}
