// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): catalogs and their entries.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	/// <summary>One row of a catalog: a key and the values of the catalog's attributes.</summary>
	public class CatalogEntry {
		public short Key { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];

		/// <summary>The attribute values joined by ", ".</summary>
		public string ToString(CultureInfo culture) =>
			string.Join(", ", (Attributes ?? new Attribute[0]).Select(a => a.RawValue is IFormattable f ? f.ToString(null, culture) : a.Value));

		public override string ToString() => ToString(CultureInfo.CurrentCulture);
	}

	public class Catalog {
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort[] ValidAttributes { get; set; } = new ushort[0];
		public CatalogEntry[] CatalogEntries { get; set; } = new CatalogEntry[0];

		/// <summary>The entry with the key, or null.</summary>
		public CatalogEntry this[int key] => CatalogEntries?.FirstOrDefault(e => e.Key == key);

		public override string ToString() => Name;
	}

	/// <summary>Catalogs of a database, by Uuid.</summary>
	public class CatalogCollection : IEnumerable<Catalog> {
		readonly List<Catalog> _Catalogs = new List<Catalog>();

		public CatalogCollection() { }

		public CatalogCollection(IEnumerable<Catalog> catalogs) {
			_Catalogs.AddRange(catalogs);
		}

		/// <summary>The catalog with the Uuid, or null.</summary>
		public Catalog this[Guid uuid] => _Catalogs.FirstOrDefault(c => c.Uuid == uuid);

		public void Add(Catalog catalog) {
			_Catalogs.RemoveAll(c => c.Uuid == catalog.Uuid);
			_Catalogs.Add(catalog);
		}

		public IEnumerator<Catalog> GetEnumerator() => _Catalogs.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
