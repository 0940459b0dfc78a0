/*
 * A line of '=' characters only; it carries no data besides its type.
 */
using System.Diagnostics;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	[DebuggerDisplay("Separator")]
	public class SeparatorField : IHolosField
	{
		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
