// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Json): JSON tree conversion, cloning and assignment of options objects.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json {
	public static class JsonLinqSerializableExtensions {
		/// <summary>IJsonLinqSerializable objects write themselves; any other object is written by the serializer.</summary>
		public static JToken ToJSON(this object obj, JsonSerializer serializer = null) {
			serializer = serializer ?? JsonSerializationHelper.CreateSerializer();
			if (obj == null)
				return JValue.CreateNull();
			if (obj is IJsonLinqSerializable serializable)
				return serializable.Serialize(serializer);
			return JToken.FromObject(obj, serializer);
		}

		/// <summary>Reads the token into the existing object.</summary>
		public static void FromJSON(this object obj, JToken token, JsonSerializer serializer = null) {
			serializer = serializer ?? JsonSerializationHelper.CreateSerializer();
			if (token == null || token.Type == JTokenType.Null)
				return;
			if (obj is IJsonLinqSerializable serializable)
				serializable.Deserialize(token, serializer);
			else
				using (var reader = token.CreateReader())
					serializer.Populate(reader, obj);
		}

		/// <summary>Reads the named property of the object into the existing object; a missing property leaves it as it is.</summary>
		public static void FromJSONProperty(this object obj, JObject jObject, string propertyName, JsonSerializer serializer = null) {
			var token = jObject?[propertyName];
			if (token != null)
				obj.FromJSON(token, serializer);
		}

		public static T JSONClone<T>(this T obj, JsonSerializer serializer = null) where T : class {
			if (obj == null)
				return null;
			serializer = serializer ?? JsonSerializationHelper.CreateSerializer();
			var token = obj.ToJSON(serializer);
			return (T)token.ToObject(obj.GetType(), serializer);
		}

		/// <summary>Copies the JSON state of source into target.</summary>
		public static void JSONAssign<T>(this T target, T source, JsonSerializer serializer = null) where T : class {
			serializer = serializer ?? JsonSerializationHelper.CreateSerializer();
			target.FromJSON(source.ToJSON(serializer), serializer);
		}

		public static JObject ValidateAsSerializationObject(this JToken token) {
			return token as JObject ?? throw new JsonSerializationException("The serialized data is not a JSON object.");
		}
	}
}
