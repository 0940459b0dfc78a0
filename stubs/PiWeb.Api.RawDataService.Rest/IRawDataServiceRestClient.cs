// Stand-in for the maker's raw-data service REST client (Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest): files attached to parts,
// characteristics, measurements and values. The stand-in server (DataService.Rest.StandInServer) implements it.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest {
	using System.Threading.Tasks;

	/// <summary>
	/// Client of the raw-data service. ListRawData gives the descriptions (no content) of the files of the targets (uuids null =
	/// every target of that kind); GetRawData the content of one file. CreateRawData stores a new file and, when Key is negative,
	/// gives it the next free key of the target (written back to the argument). UpdateRawData replaces the file with that key;
	/// DeleteRawData removes one file, or all files of the target when key is null. The target must exist; the root part
	/// (Uuid Guid.Empty) always does and holds the database-wide files.
	/// </summary>
	public interface IRawDataServiceRestClient {
		Task<RawDataInformation[]> ListRawData(RawDataEntity entity, string[] uuids = null);
		Task<byte[]> GetRawData(RawDataTargetEntity target, int key);
		Task CreateRawData(RawData data);
		Task UpdateRawData(RawData data);
		Task DeleteRawData(RawDataTargetEntity target, int? key = null);
	}
}
