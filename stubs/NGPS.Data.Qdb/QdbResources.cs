// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb): marker class of the database texts (QdbResources.resx).
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public class QdbResources {
	}
}
