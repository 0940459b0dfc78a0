/*
 * Collects file positions of definitions and of measurement values so that highlights from several
 * sources can be merged into one set.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	public class EntityHighlightInformation
	{
		public readonly List<FilePositionInfo> DefinitionPositions = new List<FilePositionInfo>();
		public readonly List<FilePositionInfo> MeasurementValuePositions = new List<FilePositionInfo>();

		/// <summary>
		/// Appends rather than replaces, so duplicate positions from repeated merges are kept.
		/// </summary>
		public void Add(EntityHighlightInformation newEntityHighlights)
		{
			DefinitionPositions.AddRange(newEntityHighlights.DefinitionPositions);
			MeasurementValuePositions.AddRange(newEntityHighlights.MeasurementValuePositions);
		}
	}
}
