// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Json): the serializer settings and JSON reading used for stored options.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json {
	public static class JsonSerializationHelper {
		/// <summary>Enums are written by name; lists are replaced, not appended to, when read into an object.</summary>
		public static JsonSerializer CreateSerializer() {
			var serializer = new JsonSerializer {
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				Formatting = Formatting.Indented
			};
			serializer.Converters.Add(new StringEnumConverter());
			return serializer;
		}

		public static JToken Deserialize(Stream stream) {
			using (var reader = new JsonTextReader(new StreamReader(stream)))
				return JToken.ReadFrom(reader);
		}
	}
}
