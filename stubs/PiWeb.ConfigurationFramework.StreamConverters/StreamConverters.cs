// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters): turn stored bytes into a JSON tree and back.
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters {
	/// <summary>Reads a configuration tree from a stream and writes it to one.</summary>
	public interface IStreamConverter {
		/// <summary>Returns the tree, or null when the stream holds nothing.</summary>
		JToken Read(Stream stream);

		void Write(Stream stream, JToken tree);
	}

	/// <summary>The tree as JSON text.</summary>
	public class TextJsonStreamConverter : IStreamConverter {
		private readonly Encoding _Encoding;

		/// <param name="encoding">the text encoding; null for UTF-8</param>
		public TextJsonStreamConverter(Encoding encoding = null) {
			_Encoding = encoding ?? new UTF8Encoding(false);
		}

		public JToken Read(Stream stream) {
			string text;
			using (var reader = new StreamReader(stream, _Encoding, true, 4096, true))
				text = reader.ReadToEnd();
			if (string.IsNullOrWhiteSpace(text))
				return null;
			try {
				return JToken.Parse(text);
			} catch (JsonReaderException exception) {
				throw new ConfigException("The configuration is not valid JSON: " + exception.Message, exception);
			}
		}

		public void Write(Stream stream, JToken tree) {
			using (var writer = new StreamWriter(stream, _Encoding, 4096, true))
			using (var jsonWriter = new JsonTextWriter(writer) { Formatting = Formatting.Indented })
				tree.WriteTo(jsonWriter);
		}
	}

	/// <summary>The tree held in one entry of a zip archive, converted by an inner converter.</summary>
	public class ZipStreamConverter : IStreamConverter {
		private readonly string _EntryName;
		private readonly IStreamConverter _EntryConverter;
		private readonly bool _Compress;

		public ZipStreamConverter(string entryName, IStreamConverter entryConverter, bool compress = true) {
			_EntryName = entryName;
			_EntryConverter = entryConverter;
			_Compress = compress;
		}

		public JToken Read(Stream stream) {
			ZipArchive archive;
			try {
				archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
			} catch (InvalidDataException exception) {
				throw new ConfigException("The configuration is not a valid zip archive.", exception);
			}
			using (archive) {
				var entry = archive.GetEntry(_EntryName);
				if (entry == null)
					throw new ConfigZipEntryException(_EntryName);
				using (var entryStream = entry.Open())
					return _EntryConverter.Read(entryStream);
			}
		}

		public void Write(Stream stream, JToken tree) {
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true)) {
				var entry = archive.CreateEntry(_EntryName, _Compress ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
				using (var entryStream = entry.Open())
					_EntryConverter.Write(entryStream, tree);
			}
		}
	}
}
