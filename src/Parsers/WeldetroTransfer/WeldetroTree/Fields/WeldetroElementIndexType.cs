/*
 * Index kinds for Weldetro elements: part, characteristic or node.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public enum WeldetroElementIndexType
	{
		Part,
		Characteristic,
		Node
	}
}
