// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq): converter that lets IJsonLinqSerializable objects (de)serialize themselves.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq {
	public abstract class JsonIntrusiveLinqConverter : JsonConverter {
		/// <summary>Creates the instance that the JSON token is read into.</summary>
		protected virtual object Create(JToken token, Type objectType) {
			return Activator.CreateInstance(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var token = JToken.Load(reader);
			if (token.Type == JTokenType.Null)
				return null;
			var result = existingValue ?? Create(token, objectType);
			((IJsonLinqSerializable)result).Deserialize(token, serializer);
			return result;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			((IJsonLinqSerializable)value).Serialize(serializer).WriteTo(writer);
		}
	}
}
