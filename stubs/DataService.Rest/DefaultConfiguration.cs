// Stand-in for the database server (top-level namespace DataService.Rest): the configuration a new stand-in server starts with.
namespace DataService.Rest {
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// The attribute keys the parsers and their default mappings write (taken from src: the keys of the default MappingEntry
	/// lists of the parser options, the Solnedor parsers' keys and NGPS AttributeIds), so that imports can be written. Keys
	/// that carry numbers or times are typed, all others are texts of up to 255 characters.
	/// </summary>
	public static class DefaultConfiguration {
		static readonly ushort[] _PartKeys = {
			1001, 1002, 1034, 1035, 1038, 1041, 1506, 1507, 1510, 1900, 1931, 1932, 1933, 1936, 1937, 1939, 1942, 1943
		};

		static readonly ushort[] _CharacteristicKeys = {
			2003, 2004, 2006, 2021, 2022, 2100, 2101, 2110, 2111, 2112, 2113, 2114, 2115, 2120, 2297, 2298, 2299, 2342, 2343, 2344, 2511,
			2540, 2541, 2542, 2543, 2544, 2545, 2546, 2547, 2548, 2549, 2555, 2570, 2571, 2580, 2581, 2582, 2584, 2932, 2933,
			12004, 12010, 12360, 12361, 13001, 13002, 13003, 13010, 13011, 13012, 13013, 13014, 13015, 13016, 13020
		};

		static readonly ushort[] _FloatCharacteristicKeys = {
			2100, 2101, 2110, 2111, 2112, 2113, 2114, 2115, 2540, 2541, 2542, 2543, 2544, 2545, 2546, 2547, 2548, 2549
		};

		static readonly ushort[] _IntegerCharacteristicKeys = { 2299, 12361 };

		static readonly ushort[] _MeasurementKeys = {
			3, 4, 6, 8, 9, 10, 12, 14, 15, 16, 17, 19, 26, 32, 42, 51, 53,
			844, 850, 853, 854, 855, 856, 857, 858, 860, 861, 862, 863, 864, 866, 867, 868, 870, 871, 873
		};

		public static Configuration Create() => new Configuration {
			PartAttributes = _PartKeys.Select(k => Text(k)).ToArray(),
			CharacteristicAttributes = _CharacteristicKeys.Select(k => _FloatCharacteristicKeys.Contains(k) ? Typed(k, AttributeType.Float) : _IntegerCharacteristicKeys.Contains(k) ? Typed(k, AttributeType.Integer) : Text(k)).ToArray(),
			MeasurementAttributes = _MeasurementKeys.Select(k => k == AttributeIndex.Date ? Typed(k, AttributeType.DateTime) : Text(k)).ToArray(),
			ValueAttributes = new AbstractAttributeDefinition[] { Typed(AttributeIndex.Value, AttributeType.Float) }
		};

		static AbstractAttributeDefinition Text(ushort key) => new AttributeDefinition(key, "K" + key, AttributeType.AlphaNumeric, 255);
		static AbstractAttributeDefinition Typed(ushort key, AttributeType type) => new AttributeDefinition(key, "K" + key, type, 0);
	}
}
