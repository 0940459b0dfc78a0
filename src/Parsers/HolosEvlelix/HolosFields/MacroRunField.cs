/*
 * The macro run header: its name token plus the identifier, date and time tokens that FieldLexer
 * reads as the first three whitespace-separated words after the colon. The constructor rejects any
 * null token with ArgumentNullException, and Accept passes the field to the visitor's Visit
 * overload for this type.
 */
using System;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("MacroRun: {" + nameof(Name) + "." + nameof(GeneralToken<string>.Value) + "} => {" + nameof(MacroIdent) + "." + nameof(GeneralToken<string>.Value) + "}, {" + nameof(Date) + "." + nameof(GeneralToken<string>.Value) + "}, {" + nameof(Time) + "." + nameof(GeneralToken<string>.Value) + "}")]
	public class MacroRunField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> Name { get; private set; }

		public GeneralToken<string> MacroIdent { get; private set; }

		/// <summary>
		/// Kept as raw text; no date or time parsing happens here.
		/// </summary>
		public GeneralToken<string> Date { get; private set; }

		public GeneralToken<string> Time { get; private set; }

		// CONSTRUCTORS

		public MacroRunField(GeneralToken<string> name, GeneralToken<string> macroIdent, GeneralToken<string> date, GeneralToken<string> time)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			if (macroIdent == null)
				throw new ArgumentNullException(nameof(macroIdent));

			if (date == null)
				throw new ArgumentNullException(nameof(date));

			if (time == null)
				throw new ArgumentNullException(nameof(time));

			Name = name;
			MacroIdent = macroIdent;
			Date = date;
			Time = time;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
