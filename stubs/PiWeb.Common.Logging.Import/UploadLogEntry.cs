// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): one entry of the upload log kept with an inspection plan.
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	/// <summary>
	/// One upload: where it went and the uploaded files (so they can be imported again).
	/// </summary>
	public class UploadLogEntry {
		public PathInformation ImportPath { get; set; }

		public List<UploadLogFile> ImportData { get; } = new List<UploadLogFile>();
	}

	/// <summary>A file of an upload, with its content.</summary>
	public class UploadLogFile {
		public UploadLogFile(string filename, byte[] data) {
			Filename = filename;
			Data = data;
		}

		public string Filename { get; }

		public byte[] Data { get; }
	}
}
