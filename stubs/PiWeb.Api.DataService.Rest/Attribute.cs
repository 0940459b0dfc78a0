// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): attribute key/value pairs.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;
	using System.Globalization;

	/// <summary>Attribute of an entity: a key and a value, kept raw (typed) and as an invariant string.</summary>
	public class Attribute {
		public Attribute(ushort key, object value) {
			Key = key;
			RawValue = value;
		}

		public ushort Key { get; set; }

		/// <summary>The typed value (string, int, double, DateTime, …), or null.</summary>
		public object RawValue { get; set; }

		/// <summary>The value as invariant string (dates as round-trip "o"); setting it stores the string.</summary>
		public string Value {
			get => ToInvariantString(RawValue);
			set => RawValue = value;
		}

		public bool IsNull() => RawValue == null;

		public bool TryGetRawValue(out string value) {
			value = RawValue as string;
			return value != null;
		}

		public bool TryGetRawValue(out int value) {
			switch (RawValue) {
				case int i: value = i; return true;
				case short or ushort or byte or sbyte or long or uint:
					var l = Convert.ToInt64(RawValue, CultureInfo.InvariantCulture);
					value = (int)l;
					return l >= int.MinValue && l <= int.MaxValue;
				case string s when int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value): return true;
			}
			value = 0;
			return false;
		}

		public bool TryGetRawValue(out double value) {
			switch (RawValue) {
				case double d: value = d; return true;
				case float or decimal or int or short or ushort or byte or sbyte or long or uint:
					value = Convert.ToDouble(RawValue, CultureInfo.InvariantCulture);
					return true;
				case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value): return true;
			}
			value = 0;
			return false;
		}

		public bool TryGetRawValue(out DateTime value) {
			switch (RawValue) {
				case DateTime d: value = d; return true;
				case string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value): return true;
			}
			value = default;
			return false;
		}

		public static string ToInvariantString(object value) {
			switch (value) {
				case null: return null;
				case string s: return s;
				case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		public override string ToString() => $"{Key}={Value}";
	}
}
