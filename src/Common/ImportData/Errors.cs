using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData {
	/// <summary>Contains information about an attribute conversion error.</summary>
	public class AttributeConversionError {
		/// <summary>
		/// Plain public fields filled by the converter; text defaults to empty and Path defaults to
		/// the root so formatting never needs a null check for them.
		/// </summary>
		public ushort AttributeKey;
		public AttributeType AttributeType;
		public string DisplayValue = string.Empty;
		public Entity ItemType;
		/// <summary>
		/// Only shown in the log when ItemType is a measurement or value.
		/// </summary>
		public uint? MeasurementIndex;
		public PathInformation Path = PathInformation.Root;
	}

	/// <summary>Contains information about an error with a catalog column.</summary>
	public class CatalogColumnError {
		public ushort AttributeKey;
		public string CatalogDisplayName = string.Empty;
		/// <summary>
		/// Used as the grouping key; an error left at Guid.Empty is grouped with all others lacking
		/// a catalog GUID.
		/// </summary>
		public Guid CatalogGuid = Guid.Empty;
		/// <summary>
		/// Second grouping level within a catalog; together with CatalogGuid it decides whether an
		/// error is new or only counted.
		/// </summary>
		public ushort ColumnKey;
		public string DisplayValue = string.Empty;
		public Entity ItemType;
		public uint? MeasurementIndex;
		public PathInformation Path = PathInformation.Root;
	}

	/// <summary>Contains information about a conversion error with a catalog column.</summary>
	public class CatalogColumnConversionError {
		public ushort AttributeKey;
		public AttributeType AttributeType;
		public string CatalogDisplayName = string.Empty;
		public Guid CatalogGuid = Guid.Empty;
		public ushort ColumnKey;
		public string DisplayValue = string.Empty;
		public Entity ItemType;
		public uint? MeasurementIndex;
		public PathInformation Path = PathInformation.Root;
	}

	/// <summary>Contains basic information about an error like the count of additional errors or the underlying item.</summary>
	public class BasicErrorInformation<T>
	{
		/// <summary>Additional counter for the error. This can contain the count of additional errors with the same type.</summary>
		public uint AdditionalCounter { get; set; }

		/// <summary>Underlying error or extra information.</summary>
		public T Detail { get; set; }
	}
}
