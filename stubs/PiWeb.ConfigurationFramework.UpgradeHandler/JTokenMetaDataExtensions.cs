// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler): cleans a tree before it is upgraded.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler {
	public static class JTokenMetaDataExtensions {
		/// <summary>Removes the JSON metadata properties ("$type", "$id", …) from the tree, at every depth.</summary>
		public static void RemoveAllMetaData(this JToken token) {
			if (!(token is JContainer container))
				return;
			foreach (var property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name.StartsWith("$")).ToList())
				property.Remove();
		}
	}
}
