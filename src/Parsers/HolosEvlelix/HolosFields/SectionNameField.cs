/*
 * Fallback field for any Data-state line that matches no other rule; Value is the whole trimmed
 * line.
 */
using System;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("Section name: {" + nameof(Value) + "." + nameof(GeneralToken<string>.Value) + "}")]
	public class SectionNameField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> Value { get; private set; }

		// CONSTRUCTORS

		public SectionNameField(GeneralToken<string> value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			Value = value;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
