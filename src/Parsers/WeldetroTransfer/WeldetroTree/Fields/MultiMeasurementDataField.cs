/*
 * Holds a nested list of value tokens with a line number and passes itself to a visitor.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	[DebuggerDisplay("Line {Line}: {MeasurementValues.Count} values")]
	public class MultiMeasurementDataField : IWeldetroField
	{
		/// <summary>
		/// A public mutable field, unlike the read-only properties; the debugger display shows it.
		/// </summary>
		public int Line;

		public MultiMeasurementDataField(List<List<GeneralToken<string>>> attributeValues, int line)
		{
			MeasurementValues = attributeValues;
			Line = line;
		}

		public List<List<GeneralToken<string>>> MeasurementValues { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
