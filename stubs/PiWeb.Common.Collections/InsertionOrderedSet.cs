// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a set that enumerates in insertion order.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	public class InsertionOrderedSet<T> : ICollection<T>, IReadOnlyCollection<T> {
		private readonly HashSet<T> _Set = new HashSet<T>();
		private readonly List<T> _Items = new List<T>();

		public int Count => _Items.Count;
		public bool IsReadOnly => false;

		/// <summary>Adds the item unless the set holds it already.</summary>
		public bool Add(T item) {
			if (!_Set.Add(item))
				return false;
			_Items.Add(item);
			return true;
		}

		void ICollection<T>.Add(T item) => Add(item);

		public bool Contains(T item) => _Set.Contains(item);

		public bool Remove(T item) {
			if (!_Set.Remove(item))
				return false;
			_Items.Remove(item);
			return true;
		}

		public void Clear() {
			_Set.Clear();
			_Items.Clear();
		}

		public void CopyTo(T[] array, int arrayIndex) => _Items.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => _Items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
