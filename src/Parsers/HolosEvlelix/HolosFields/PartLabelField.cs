/*
 * A Data-state line that holds only a name and a colon; PartName is the name before the colon, and
 * Accept dispatches to the visitor.
 */
using System;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("Part: {" + nameof(PartName) + "." + nameof(GeneralToken<string>.Value) + "}")]
	public class PartLabelField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> PartName { get; private set; }

		// CONSTRUCTORS

		public PartLabelField(GeneralToken<string> partName)
		{
			if (partName == null)
				throw new ArgumentNullException(nameof(partName));

			PartName = partName;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
