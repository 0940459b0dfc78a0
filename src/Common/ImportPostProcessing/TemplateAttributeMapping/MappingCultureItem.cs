using System.Globalization;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// A culture choice of a mapping value, stored by culture name. A null name stands for "no
	/// culture" (the import's default is used); the empty name is the invariant culture.
	/// </summary>
	public class MappingCultureItem
	{
		public MappingCultureItem()
		{
		}

		public MappingCultureItem(CultureInfo cultureInfo)
		{
			Name = cultureInfo?.Name;
		}

		public string Name { get; set; }

		[JsonIgnore]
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
	}
}
