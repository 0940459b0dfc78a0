/*
 * Field that carries an error message with its line and row; accepting a visitor hands it to
 * Visit(ErrorField), where TreeBuilder logs it as a warning with both positions shifted by one.
 */
using System;
using System.Diagnostics;



namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{




	[DebuggerDisplay("Error: [{Line}, {Row}] {Message}")]
	public class ErrorField : IHolosField
	{
		public string Message{ get; private set; }
		public int Line{ get; private set; }
		public int Row{ get; private set; }



		public ErrorField(string message, int line, int row)
		{
			if (message == null) throw new ArgumentNullException(nameof(message));
			Message = message;
			Line = line;
			Row = row;
		}



		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
