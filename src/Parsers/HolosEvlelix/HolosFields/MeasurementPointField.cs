/*
 * A measurement point line: the integer token from columns 0 to 2, kept as text in Index, and the
 * name cut by ParseCharName; a comment after the name is not stored. Both tokens must be non-null.
 */
using System;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("Measurement point: [{" + nameof(Index) + "." + nameof(GeneralToken<string>.Value) + "}] {" + nameof(Name) + "." + nameof(GeneralToken<string>.Value) + "}")]
	public class MeasurementPointField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> Index { get; private set; }

		public GeneralToken<string> Name { get; private set; }

		// CONSTRUCTORS

		public MeasurementPointField(GeneralToken<string> index, GeneralToken<string> name)
		{
			if (index == null)
				throw new ArgumentNullException(nameof(index));

			if (name == null)
				throw new ArgumentNullException(nameof(name));

			Index = index;
			Name = name;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
