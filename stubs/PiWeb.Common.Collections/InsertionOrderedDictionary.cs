// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a dictionary that enumerates in insertion order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	/// <summary>
	/// A dictionary whose keys, values and pairs come out in the order they were first added.
	/// </summary>
	public class InsertionOrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
		private readonly Dictionary<TKey, TValue> _Items;
		private readonly List<TKey> _Keys = new List<TKey>();

		public InsertionOrderedDictionary() : this(null) {
		}

		public InsertionOrderedDictionary(IEqualityComparer<TKey> comparer) {
			_Items = new Dictionary<TKey, TValue>(comparer);
		}

		/// <summary>The keys in insertion order.</summary>
		public IList<TKey> KeysList => _Keys.AsReadOnly();

		public TValue this[TKey key] {
			get => _Items[key];
			set {
				if (!_Items.ContainsKey(key))
					_Keys.Add(key);
				_Items[key] = value;
			}
		}

		public ICollection<TKey> Keys => _Keys.AsReadOnly();
		public ICollection<TValue> Values => _Keys.Select(k => _Items[k]).ToList().AsReadOnly();
		public int Count => _Keys.Count;
		public bool IsReadOnly => false;

		public void Add(TKey key, TValue value) {
			_Items.Add(key, value);
			_Keys.Add(key);
		}

		public bool ContainsKey(TKey key) => _Items.ContainsKey(key);

		public bool Remove(TKey key) {
			if (!_Items.Remove(key))
				return false;
			_Keys.Remove(key);
			return true;
		}

		public bool TryGetValue(TKey key, out TValue value) => _Items.TryGetValue(key, out value);

		public void Clear() {
			_Items.Clear();
			_Keys.Clear();
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_Items).Contains(item);

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			foreach (var pair in this)
				array[arrayIndex++] = pair;
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
			return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			foreach (var key in _Keys)
				yield return new KeyValuePair<TKey, TValue>(key, _Items[key]);
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
