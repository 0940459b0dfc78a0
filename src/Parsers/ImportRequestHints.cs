/*
 * Combinable flags; InspectionPlanOnly is zero, meaning no bits set, and for example
 * Measurements|RawData = 3.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	[Flags]
	public enum ImportRequestHints
	{
		InspectionPlanOnly = 0,
		Measurements = 1,
		RawData = (1 << 1),
		GenerateHighlightInformation = (1 << 2),
		LimitToInitialPreviewData = 1 << 7
	}
}
