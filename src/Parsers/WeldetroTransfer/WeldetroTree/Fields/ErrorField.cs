/*
 * Carries no data; lets a visitor handle an error entry as its own kind.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class ErrorField : IWeldetroField
	{
		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
