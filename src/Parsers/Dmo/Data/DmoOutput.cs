/*
 * Holds the state of one output scope: attribute mappings, references to the coordinate system and
 * region, identifier lists for features, tolerances and their actuals, and dictionaries of locally
 * defined items. OutputScopeFinishedEventArgs carries an instance. CopyDescription returns a new
 * DmoOutput that shares the scalar references and identifier collections, has its own attribute
 * dictionary, and starts with empty local dictionaries.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public class DmoOutput
	{
		public DmoOutput CopyDescription()
		{
			var result = new DmoOutput
			{
				AnyFeatureIdents = AnyFeatureIdents,
				AnyToleranceIdents = AnyToleranceIdents,

				FeatureIdents = FeatureIdents,
				FeatureActualIdents = FeatureActualIdents,
				ToleranceIdents = ToleranceIdents,
				ToleranceActualIdents = ToleranceActualIdents,

				CoordinateSystem = CoordinateSystem,
				MeasurementRegion = MeasurementRegion,
				MeasurementCategory = MeasurementCategory,
				PreceedingOutfil = PreceedingOutfil,
				NominalPrecceedingOutfil = NominalPrecceedingOutfil
			};

			// Entries go into the new object's own dictionary, so adding or removing keys on
			// either object leaves the other unchanged. The IPositionalString values themselves
			// are shared.
			foreach (var pair in AttributeMappings)
			{
				result.AttributeMappings.Add(pair.Key, pair.Value);
			}

			return result;
		}

		public Dictionary<string, IPositionalString> AttributeMappings { get; set; } = new Dictionary<string, IPositionalString>();

		public IPositionalString CoordinateSystem;

		public IPositionalString MeasurementRegion;

		public IPositionalString MeasurementCategory;

		public IPositionalString PreceedingOutfil;

		public IPositionalString NominalPrecceedingOutfil;

		/// <summary>
		/// These lists start as one shared empty read-only list rather than null, so enumerating
		/// one that was never assigned yields nothing instead of failing.
		/// </summary>
		public IReadOnlyCollection<IPositionalString> FeatureActualIdents = _EmptyCollection;

		public IReadOnlyCollection<IPositionalString> FeatureIdents = _EmptyCollection;

		public IReadOnlyCollection<IPositionalString> ToleranceIdents = _EmptyCollection;

		public IReadOnlyCollection<IPositionalString> ToleranceActualIdents = _EmptyCollection;

		public IReadOnlyCollection<IPositionalString> AnyFeatureIdents = _EmptyCollection;

		public IReadOnlyCollection<IPositionalString> AnyToleranceIdents = _EmptyCollection;
		
		/// <summary>
		/// Keyed by name. CopyDescription leaves these dictionaries empty in the copy.
		/// </summary>
		public readonly Dictionary<string, DmoFeature> LocalFeatures = new Dictionary<string, DmoFeature>();
		public readonly Dictionary<string, DmoFeatureActual> LocalFeatureActuals = new Dictionary<string, DmoFeatureActual>();

		public readonly Dictionary<string, DmoTolerance> LocalTolerances = new Dictionary<string, DmoTolerance>();
		public readonly Dictionary<string, DmoMeasurementValue> LocalMeasurementValues = new Dictionary<string, DmoMeasurementValue>();

		/// <summary>
		/// Being static, this field is initialized before any instance field initializer reads it,
		/// even though it is declared last.
		/// </summary>
		private static readonly IReadOnlyCollection<IPositionalString> _EmptyCollection = new List<IPositionalString>().AsReadOnly();
	}
}
