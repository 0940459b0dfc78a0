// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq): objects that write and read themselves as JSON trees.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq {
	public interface IJsonLinqSerializable {
		JToken Serialize(JsonSerializer serializer);
		void Deserialize(JToken jToken, JsonSerializer serializer);
	}
}
