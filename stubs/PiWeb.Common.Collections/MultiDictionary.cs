// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a dictionary holding several values per key.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	public interface IMultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
		void Add(TKey key, TValue value);
	}

	/// <summary>
	/// Keeps a list of values per key; keys and values come out in insertion order. As a
	/// collection of key-value pairs it goes to JSON and back as a list of pairs.
	/// </summary>
	public class MultiDictionary<TKey, TValue> : IMultiDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>> {
		private readonly InsertionOrderedDictionary<TKey, List<TValue>> _Items;

		public MultiDictionary() : this(null) {
		}

		public MultiDictionary(IEqualityComparer<TKey> comparer) {
			_Items = new InsertionOrderedDictionary<TKey, List<TValue>>(comparer);
		}

		/// <summary>The values of the key, an empty list when it has none.</summary>
		public IList<TValue> this[TKey key] => _Items.TryGetValue(key, out var values) ? values.AsReadOnly() : (IList<TValue>)new TValue[0];

		public IEnumerable<TKey> Keys => _Items.Keys;

		public IEnumerable<KeyValuePair<TKey, List<TValue>>> KeyValues => _Items;

		/// <summary>The number of key-value pairs.</summary>
		public int Count => _Items.Sum(pair => pair.Value.Count);

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

		void ICollection<KeyValuePair<TKey, TValue>>.Clear() => _Items.Clear();

		public void Add(TKey key, TValue value) {
			GetList(key).Add(value);
		}

		public void AddRange(TKey key, IEnumerable<TValue> values) {
			GetList(key).AddRange(values);
		}

		public bool ContainsKey(TKey key) => _Items.ContainsKey(key);

		public bool TryGetValue(TKey key, out IList<TValue> values) {
			if (_Items.TryGetValue(key, out var list)) {
				values = list.AsReadOnly();
				return true;
			}
			values = null;
			return false;
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) {
			return _Items.TryGetValue(item.Key, out var list) && list.Contains(item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
			if (!_Items.TryGetValue(item.Key, out var list) || !list.Remove(item.Value))
				return false;
			if (list.Count == 0)
				_Items.Remove(item.Key);
			return true;
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			foreach (var pair in this)
				array[arrayIndex++] = pair;
		}

		private List<TValue> GetList(TKey key) {
			if (!_Items.TryGetValue(key, out var list))
				_Items.Add(key, list = new List<TValue>());
			return list;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			return _Items.SelectMany(pair => pair.Value.Select(value => new KeyValuePair<TKey, TValue>(pair.Key, value))).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
