using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	using System;

	/// <summary>
	/// Represents the data content of a holos ascii file line containing holos header information (ID > 400).
	/// </summary>
	public class HolosAsciiHeaderStatement : IHolosAsciiStatement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HolosAsciiHeaderStatement"/> class.
		/// </summary>
		public HolosAsciiHeaderStatement(GeneralToken<UInt16> holosId, GeneralToken<string> headerName, GeneralToken<string> headerValue)
		{
			// The id token is kept private and read only through GetStatementId, so it never
			// changes after construction.
			this.ElementId = holosId;
			this.VariableName = headerName;
			this.VariableContent = headerValue;
		}

		private GeneralToken<UInt16> ElementId { get; set; }
		public GeneralToken<string> VariableContent { get; private set; }
		public GeneralToken<string> VariableName { get; private set; }

		/// <summary>
		/// For a header line this id is always greater than 400, because the lexer builds this
		/// statement only in that range.
		/// </summary>
		public GeneralToken<UInt16> GetStatementId()
		{
			return this.ElementId;
		}

		public EnumStatementType GetStatementType()
		{
			return EnumStatementType.Header;
		}

		public void Accept(IHolosAsciiStatementVisitor visitor)
		{
			// Double dispatch: the visitor's Visit overload for header statements is chosen here
			// at compile time.
			visitor.Visit(this);
		}
	}
}
