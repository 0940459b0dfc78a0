/*
 * Carries one named binary attachment together with its MIME type.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	public class RawDataTreeItem
	{
		public string Name { get; set; }
		public string MimeType { get; set; }
		public byte[] Data { get; set; }
	}
}
