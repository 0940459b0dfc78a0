/*
 * Two kinds of item data: attributive (categorical) or variable (measured).
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData {

	public enum ItemDataType {
		Attributive,
		Variable,
	};
}
