// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a dictionary holding a set of values per key.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	public interface ISetDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
		/// <summary>Adds the value to the key's set; false when it was there already.</summary>
		bool Add(TKey key, TValue value);
		IEnumerable<KeyValuePair<TKey, ISet<TValue>>> KeyValues { get; }
	}

	/// <summary>
	/// Keeps a hash set of values per key; keys come out in insertion order.
	/// </summary>
	public class HashSetDictionary<TKey, TValue> : ISetDictionary<TKey, TValue> {
		private readonly InsertionOrderedDictionary<TKey, ISet<TValue>> _Items = new InsertionOrderedDictionary<TKey, ISet<TValue>>();

		public IEnumerable<KeyValuePair<TKey, ISet<TValue>>> KeyValues => _Items;

		public bool Add(TKey key, TValue value) {
			if (!_Items.TryGetValue(key, out var set))
				_Items.Add(key, set = new HashSet<TValue>());
			return set.Add(value);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			return _Items.SelectMany(pair => pair.Value.Select(value => new KeyValuePair<TKey, TValue>(pair.Key, value))).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
