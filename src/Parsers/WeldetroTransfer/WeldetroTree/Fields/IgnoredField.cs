/*
 * Carries no data; lets a visitor recognise an ignored entry.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class IgnoredField : IWeldetroField
	{
		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
