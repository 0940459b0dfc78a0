/*
 * Shares state while building the tree: label-to-identifier lookups and per-tolerance-type counts.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.TreeBuilder
{
	public class ExtensionUsageTracker
	{
		/// <summary>
		/// Label keys match case-insensitively, using the invariant culture.
		/// </summary>
		public Dictionary<string, FeatureCharacteristicIdentifier> LabelExtensionMap = new Dictionary<string, FeatureCharacteristicIdentifier>(StringComparer.InvariantCultureIgnoreCase);
		public Dictionary<EnumDmoTolerances, int> ToleranceTypeCounter = new Dictionary<EnumDmoTolerances, int>();
	}
}
