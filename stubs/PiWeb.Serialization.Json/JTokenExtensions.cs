// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Json): helpers for editing JSON trees (used by the options migration).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json {
	public static class JTokenExtensions {
		/// <summary>The children of the token at the path; none when there is no token there.</summary>
		public static IEnumerable<JToken> SelectChildrenToken(this JToken token, string path) {
			return token.SelectToken(path)?.Children().ToList() ?? new List<JToken>();
		}

		/// <summary>The tokens at the path below each of the tokens (where there is one).</summary>
		public static IEnumerable<JToken> CollectToken(this IEnumerable<JToken> tokens, string path) {
			return tokens.Select(t => t.SelectToken(path)).Where(t => t != null).ToList();
		}

		/// <summary>The children of each of the tokens.</summary>
		public static IEnumerable<JToken> CollectChildrenToken(this IEnumerable<JToken> tokens) {
			return tokens.SelectMany(t => t.Children()).ToList();
		}

		/// <summary>Renames the property of an object, keeping its value and place; nothing happens when there is none or the token is no object.</summary>
		public static void RenameProperty(this JToken token, string oldName, string newName) {
			if (!(token is JObject jObject) || !(jObject.Property(oldName) is JProperty property))
				return;
			property.Replace(new JProperty(newName, property.Value));
		}
	}

	public static class JsonOverlayHelper {
		/// <summary>The overlay laid over the base: objects are merged property by property, anything else is replaced by the overlay's value.</summary>
		public static JToken Overlay(JToken baseToken, JToken overlay) {
			if (overlay == null)
				return baseToken;
			if (!(baseToken is JObject baseObject) || !(overlay is JObject overlayObject))
				return overlay.DeepClone();
			var result = (JObject)baseObject.DeepClone();
			foreach (var property in overlayObject.Properties())
				result[property.Name] = Overlay(result[property.Name], property.Value);
			return result;
		}
	}
}
