/*
 * Holds one parsed data line as tokens: a ushort statement id that selects its definition blocks,
 * a running id, the measurement point name, and the remaining arguments in file order. Accept
 * hands it to the visitor's data overload, where TreeBuilder reads the arguments as nominal or
 * actual values depending on its ArgumentMode.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	public class HolosAsciiDataStatement : IHolosAsciiStatement
	{
		public HolosAsciiDataStatement( GeneralToken<ushort> elementType, GeneralToken<string> runningId, GeneralToken<string> name, List<GeneralToken<string>> statementArguments )
		{
			this.ElementType = elementType;

			this.RunningId = runningId;

			this.MeasurementPoint = name;

			this.StatementArguments = statementArguments;
		}

		private GeneralToken<ushort> ElementType { get; set; }

		public GeneralToken<string> MeasurementPoint { get; private set; }

		public GeneralToken<string> RunningId { get; private set; }

		/// <summary>
		/// Order matters: TreeBuilder slices this list front to back, block by block.
		/// </summary>
		public List<GeneralToken<string>> StatementArguments { get; private set; }

		#region IHolosAsciiStatement

		public GeneralToken<ushort> GetStatementId()
		{
			return ElementType;
		}

		public EnumStatementType GetStatementType()
		{
			return EnumStatementType.Data;
		}

		public void Accept( IHolosAsciiStatementVisitor visitor )
		{
			visitor.Visit( this );
		}

		#endregion
	}
}
