/*
 * Pairs a caption string with an optional unsigned 16-bit value that may be null.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public class KValueCaption
	{
		#region Properties

		public ushort? KValue;

		public string Caption;

		#endregion
	}
}
