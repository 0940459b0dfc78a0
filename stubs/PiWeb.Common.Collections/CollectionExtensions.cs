// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): extension methods on sequences, lists and dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	public static class CollectionExtensions {
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

		public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

		public static bool ContainsIgnoreCase(this string text, string value) => text != null && text.IndexOf(value ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;

		/// <summary>True when the sequence holds exactly one item.</summary>
		public static bool IsSingle<T>(this IEnumerable<T> items) => items.Take(2).Count() == 1;

		/// <summary>True when the sequence holds more than one item.</summary>
		public static bool IsMultiple<T>(this IEnumerable<T> items) => items.Take(2).Count() > 1;

		/// <summary>The sequence, or an empty one when it is null.</summary>
		public static IEnumerable<T> AllowNull<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

		public static IEnumerable<T> SkipFirst<T>(this IEnumerable<T> items) => items.Skip(1);

		public static IEnumerable<T> FilterNull<T>(this IEnumerable<T> items) where T : class => items.Where(item => item != null);

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
			foreach (var item in items)
				action(item);
		}

		/// <summary>The value of the key, or <paramref name="defaultValue"/> when the key is missing.</summary>
		public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default) {
			return key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
		}

		/// <summary>Lets a pair be deconstructed: <c>foreach (var (key, value) in dictionary)</c>.</summary>
		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value) {
			key = pair.Key;
			value = pair.Value;
		}

		/// <summary>Moves the item at <paramref name="oldIndex"/> to <paramref name="newIndex"/>.</summary>
		public static void Move<T>(this IList<T> list, int oldIndex, int newIndex) {
			var item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		public static IEnumerable<T> GetRange<T>(this IReadOnlyList<T> list, int startIndex, int count) {
			for (var i = startIndex; i < startIndex + count; i++)
				yield return list[i];
		}
	}
}
