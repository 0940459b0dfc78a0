// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): an observable collection that adds many items with one notification.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	public class BulkObservableCollection<T> : ObservableCollection<T> {
		/// <summary>Adds the items and raises a single Reset notification.</summary>
		public void AddRange(IEnumerable<T> items) {
			CheckReentrancy();
			foreach (var item in items)
				Items.Add(item);
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
