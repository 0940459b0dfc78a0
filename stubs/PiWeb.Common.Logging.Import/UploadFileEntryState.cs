// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): the outcome of uploading one file.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	/// <summary>Ordered from best to worst (callers compare with &gt;).</summary>
	public enum UploadFileEntryState {
		Uploaded,
		Error
	}
}
