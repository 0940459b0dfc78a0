using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// A culture choice of a mapping value, identified by the culture name; in the import options
	/// JSON it is that name as string ("de-DE"). A null name stands for "no culture" (the import's
	/// default is used); the empty name is the invariant culture.
	/// </summary>
	[JsonConverter(typeof(MappingCultureItemConverter))]
	public class MappingCultureItem
	{
		public MappingCultureItem(CultureInfo cultureInfo)
		{
			Name = cultureInfo?.Name;
		}

		public string Name { get; }

		public CultureInfo CultureInfo => Name == null ? null : CultureInfo.GetCultureInfo(Name);

		public override bool Equals(object obj)
		{
			return obj is MappingCultureItem other && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return CultureInfo?.DisplayName ?? string.Empty;
		}

		private class MappingCultureItemConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => objectType == typeof(MappingCultureItem);

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return reader.TokenType == JsonToken.Null ? null : new MappingCultureItem(CultureInfo.GetCultureInfo((string)reader.Value));
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(((MappingCultureItem)value).Name);
			}
		}
	}
}
