namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

	/// <summary>
	/// Represents the data content of a holos ascii file line containing measure process information (ID = 300 or 301).
	/// </summary>
	public class HolosAsciiMeasuringProcessStatement : IHolosAsciiStatement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HolosAsciiMeasuringProcessStatement"/> class.
		/// </summary>
		public HolosAsciiMeasuringProcessStatement(GeneralToken<UInt16> elementId, GeneralToken<string> name)
		{
			// The lexer builds this statement only for ids 300 and 301, and the name is the single
			// quoted string after the id.
			this.ElementId = elementId;
			this.Name = name;
		}

		/// <summary>
		/// Like the other statements, the id is exposed only through GetStatementId and is
		/// read-only from outside.
		/// </summary>
		private GeneralToken<UInt16> ElementId { get; set; }
		public GeneralToken<string> Name { get; private set; }

		public GeneralToken<UInt16> GetStatementId()
		{
			return this.ElementId;
		}

		public EnumStatementType GetStatementType()
		{
			return EnumStatementType.Measuringprocess;
		}

		public void Accept(IHolosAsciiStatementVisitor visitor)
		{
			// Double dispatch picks the visitor's measuring-process overload.
			visitor.Visit(this);
		}
	}
}
