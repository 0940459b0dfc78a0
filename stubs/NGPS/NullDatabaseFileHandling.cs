// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS): the file handling of a host that offers none.
namespace Zenlelio.WELVIREL.NGPS {
	public class NullDatabaseFileHandling : IDatabaseFileHandling {
	}
}
