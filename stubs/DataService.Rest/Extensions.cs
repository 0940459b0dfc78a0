// Stand-in for the maker's data-service API (top-level namespace DataService.Rest): helpers on paths and catalogs.
namespace DataService.Rest {
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	public static class PathInformationExtension {
		/// <summary><paramref name="path"/> without its first <paramref name="skip"/> elements, put below <paramref name="basePath"/>.</summary>
		public static PathInformation Combine(PathInformation basePath, PathInformation path, int skip) => PathInformation.Combine(basePath, path.SubPath(skip));
	}

	public static class CatalogCollectionExtensions {
		/// <summary>The entry with <paramref name="entryKey"/> of the catalog that the attribute <paramref name="key"/> refers to, or null
		/// when the key is no catalog attribute or the entry does not exist.</summary>
		public static CatalogEntry GetCatalogueEntry(CatalogCollection catalogs, ushort key, Configuration configuration, short entryKey) {
			if (configuration?.GetDefinition(key) is not CatalogAttributeDefinition definition) return null;
			return catalogs?[definition.Catalog]?.CatalogEntries?.FirstOrDefault(e => e.Key == entryKey);
		}
	}
}
