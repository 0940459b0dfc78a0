// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.IO): stream helpers.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO {
	public static class StreamHelper {
		/// <summary>Reads the stream from its current position to the end.</summary>
		public static byte[] StreamToArray(Stream stream) {
			if (stream is MemoryStream memoryStream && memoryStream.Position == 0)
				return memoryStream.ToArray();
			using (var buffer = new MemoryStream()) {
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}
