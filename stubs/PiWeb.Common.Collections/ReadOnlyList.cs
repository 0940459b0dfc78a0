// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): an immutable list.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	/// <summary>
	/// A list whose items are fixed at construction.
	/// </summary>
	public class ReadOnlyList<T> : IReadOnlyList<T> {
		private readonly T[] _Items;

		public ReadOnlyList(params T[] items) {
			_Items = items?.ToArray() ?? new T[0];
		}

		public ReadOnlyList(IEnumerable<T> items) {
			_Items = items?.ToArray() ?? new T[0];
		}

		public T this[int index] => _Items[index];

		public int Count => _Items.Length;

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_Items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
