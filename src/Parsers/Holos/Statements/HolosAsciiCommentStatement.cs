/*
 * Holds one parsed comment statement as tokens: its numeric id, running id and the comment's text
 * lines. Accept dispatches to the visitor's comment overload, and GetStatementType reports
 * Comment.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	public class HolosAsciiCommentStatement : IHolosAsciiStatement
	{
		public HolosAsciiCommentStatement( GeneralToken<ushort> holosId, GeneralToken<string> runningId, List<GeneralToken<string>> lines )
		{
			this.ElementId = holosId;
			this.RunningId = runningId;
			this.Lines = lines;
		}

		/// <summary>
		/// Readable from outside only through GetStatementId.
		/// </summary>
		private GeneralToken<ushort> ElementId { get; set; }

		public GeneralToken<string> RunningId { get; private set; }

		public List<GeneralToken<string>> Lines { get; private set; }

		#region IHolosAsciiStatement

		public GeneralToken<ushort> GetStatementId()
		{
			return ElementId;
		}

		public EnumStatementType GetStatementType()
		{
			return EnumStatementType.Comment;
		}

		public void Accept( IHolosAsciiStatementVisitor visitor )
		{
			visitor.Visit( this );
		}

		#endregion
	}
}
