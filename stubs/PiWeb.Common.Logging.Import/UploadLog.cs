// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): the upload log format.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	public static class UploadLog {
		/// <summary>The version of the upload log format that is written.</summary>
		public const string SaveVersion = "1.0";
	}
}
