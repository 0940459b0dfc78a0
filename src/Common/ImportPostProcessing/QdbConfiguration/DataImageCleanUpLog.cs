using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.QdbConfiguration
{
	/// <summary>
	/// Simple class which holds the information about the removed attributes and catalogue entries, and some concerning details.
	/// </summary>
	public class DataImageCleanUpLog
	{
		/// <summary>
		/// HashSet of attribute identifiers which were dropped from the data sets due to not being present in
		/// the target configuration.
		/// </summary>
		public HashSet<ushort> RemovedAttributes { get; } = new HashSet<ushort>();

		/// <summary>
		/// Dictionary with key catalogue id and a list of attribute keys which were removed from the catalogue entries
		/// </summary>
		public ISetDictionary<Guid, ushort> RemovedAttributesCatEntries { get; } = new HashSetDictionary<Guid, ushort>();

		/// <summary>
		/// Dictionary with key catalogue id and a list of catalogue entry keys which were added to the target configuration
		/// </summary>
		public ISetDictionary<Guid, short> AddedCatalogueEntries { get; } = new HashSetDictionary<Guid, short>();

		/// <summary>
		/// Dictionary with key catalogue is and a set of catalog entry values which are not allowed to be added
		/// </summary>
		public MultiDictionary<Guid, string> ForbiddenNewCatalogeEntries { get; } = new MultiDictionary<Guid, string>();
		
		/// <summary>
		/// Attributes that have been truncated
		/// </summary>
		public ISet<ushort> TruncatedAttributes { get; } = new HashSet<ushort>();

		/// <summary>
		/// True if one or more characteristic/measurement attribute images have not be converted due to wrong characteristic/measurement types
		/// </summary>
		public bool SomeAttributesUnconvertible { get; set; }

		/// <summary>
		/// True if one or more characteristic/measurement attribute images have been converted to the opposite type (yields in "None")
		/// </summary>
		public bool SomeAttributesConverted { get; set; }

		/// <summary>
		/// Sets ignore duplicates, so logging the same key twice records it once.
		/// </summary>
		public void LogAttributeRemoval(ushort key)
		{
			RemovedAttributes.Add(key);
		}

		/// <summary>
		/// Keys are grouped by catalogue Guid; the same key may appear under several catalogues.
		/// </summary>
		public void LogCatalogueEntryAttributeRemoval(Guid catalogueGuid, ushort key)
		{
			RemovedAttributesCatEntries.Add(catalogueGuid, key);
		}

		/// <summary>
		/// Truncations are collected per key only, not per value or data set, so one entry covers
		/// every occurrence.
		/// </summary>
		public void LogAttributeTruncation(ushort key)
		{
			TruncatedAttributes.Add(key);
		}
	}
}
