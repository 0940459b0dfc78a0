// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): an observable collection that also reports its items' property changes.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	/// <summary>
	/// Raises <see cref="ItemPropertyChanged"/> (with the item as sender) when an item that
	/// implements <see cref="INotifyPropertyChanged"/> changes.
	/// </summary>
	public class ItemsChangedObservableCollection<T> : ObservableCollection<T> {
		public event PropertyChangedEventHandler ItemPropertyChanged;

		protected override void InsertItem(int index, T item) {
			base.InsertItem(index, item);
			Attach(item);
		}

		protected override void SetItem(int index, T item) {
			Detach(this[index]);
			base.SetItem(index, item);
			Attach(item);
		}

		protected override void RemoveItem(int index) {
			Detach(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems() {
			foreach (var item in this)
				Detach(item);
			base.ClearItems();
		}

		private void Attach(T item) {
			if (item is INotifyPropertyChanged notifying)
				notifying.PropertyChanged += OnItemPropertyChanged;
		}

		private void Detach(T item) {
			if (item is INotifyPropertyChanged notifying)
				notifying.PropertyChanged -= OnItemPropertyChanged;
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
			ItemPropertyChanged?.Invoke(sender, e);
		}
	}
}
