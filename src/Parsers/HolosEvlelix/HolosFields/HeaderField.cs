/*
 * A header line's name and value tokens, both required non-null. Accept dispatches to the
 * visitor's Visit overload for this type, and DebuggerDisplay shows both token values.
 */
using System;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("Header: {" + nameof(Name) + "." + nameof(GeneralToken<string>.Value) + "} => {" + nameof(Value) + "." + nameof(GeneralToken<string>.Value) + "}")]
	public class HeaderField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> Name { get; private set; }

		public GeneralToken<string> Value { get; private set; }

		// CONSTRUCTORS

		public HeaderField(GeneralToken<string> name, GeneralToken<string> value)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			Name = name;
			Value = value;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
