// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Localization): reads texts from the .resx that belongs to a type.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization {
	/// <summary>
	/// Texts of a type come from the resources named after its full name in its assembly
	/// (the .resx beside the type); a missing text falls back to the key itself.
	/// </summary>
	public static class ResourceHelper {
		private static readonly ConcurrentDictionary<Type, ResourceManager> _Managers = new ConcurrentDictionary<Type, ResourceManager>();

		public static string Get<T>(string key) => Get(typeof(T), key);

		public static string Get(Type type, string key) => GetText(type, key, CultureInfo.CurrentUICulture);

		public static string GetInvariant<T>(string key) => GetInvariant(typeof(T), key);

		public static string GetInvariant(Type type, string key) => GetText(type, key, CultureInfo.InvariantCulture);

		public static string Format<T>(string key, params object[] args) => Format(typeof(T), key, args);

		public static string Format(Type type, string key, params object[] args) {
			return string.Format(CultureInfo.CurrentCulture, Get(type, key), args ?? new object[0]);
		}

		public static string FormatInvariant<T>(string key, params object[] args) => FormatInvariant(typeof(T), key, args);

		public static string FormatInvariant(Type type, string key, params object[] args) {
			return string.Format(CultureInfo.InvariantCulture, GetInvariant(type, key), args ?? new object[0]);
		}

		/// <summary>The embedded resource of that name in the assembly, or null.</summary>
		public static Stream GetEmbeddedResourceStream(Assembly assembly, string name) {
			return assembly.GetManifestResourceStream(name);
		}

		private static string GetText(Type type, string key, CultureInfo culture) {
			if (key == null)
				return null;
			var manager = _Managers.GetOrAdd(type, t => new ResourceManager(t.FullName, t.Assembly));
			if (manager == null)
				return key;
			try {
				return manager.GetString(key, culture) ?? key;
			} catch (MissingManifestResourceException) {
				// The type has no resources at all: remember that, and show keys from now on.
				_Managers[type] = null;
				return key;
			}
		}
	}
}
