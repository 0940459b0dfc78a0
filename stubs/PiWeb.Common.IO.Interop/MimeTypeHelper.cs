// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.IO.Interop): MIME types of file extensions.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Interop {
	public static class MimeTypeHelper {
		private static readonly Dictionary<string, string> _MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ ".png", "image/png" },
			{ ".jpg", "image/jpeg" },
			{ ".jpeg", "image/jpeg" },
			{ ".gif", "image/gif" },
			{ ".bmp", "image/bmp" },
			{ ".tif", "image/tiff" },
			{ ".tiff", "image/tiff" },
			{ ".txt", "text/plain" },
			{ ".csv", "text/csv" },
			{ ".xml", "text/xml" },
			{ ".pdf", "application/pdf" },
			{ ".zip", "application/zip" }
		};

		/// <summary>The MIME type of the extension (".png" or "png"); "application/octet-stream" when unknown.</summary>
		public static string GetMimeTypeFromExtension(string extension) {
			if (string.IsNullOrEmpty(extension))
				return "application/octet-stream";
			if (!extension.StartsWith("."))
				extension = "." + extension;
			return _MimeTypes.TryGetValue(extension, out var mimeType) ? mimeType : "application/octet-stream";
		}
	}
}
