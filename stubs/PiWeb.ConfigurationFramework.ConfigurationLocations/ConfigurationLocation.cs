// Stand-in for the maker's configuration library (Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations): where a configuration is stored.
using System.IO;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations {
	/// <summary>
	/// A place that stores the bytes of one configuration; its stream converter turns them into the tree.
	/// Subclasses only read and write the bytes.
	/// </summary>
	public abstract class ConfigurationLocation {
		protected ConfigurationLocation(IStreamConverter streamConverter) {
			StreamConverter = streamConverter;
		}

		public IStreamConverter StreamConverter { get; }

		/// <summary>Returns the stored bytes, or null when nothing is stored.</summary>
		protected abstract byte[] ReadData();

		protected abstract void WriteData(byte[] data);

		/// <summary>Returns the stored tree, or null when nothing is stored.</summary>
		public JToken Load() {
			var data = ReadData();
			if (data == null)
				return null;
			using (var stream = new MemoryStream(data, false))
				return StreamConverter.Read(stream);
		}

		public void Save(JToken tree) {
			using (var stream = new MemoryStream()) {
				StreamConverter.Write(stream, tree);
				WriteData(stream.ToArray());
			}
		}
	}

	/// <summary>A configuration stored in a file.</summary>
	public class FileConfigurationLocation : ConfigurationLocation {
		public FileConfigurationLocation(string fileName, IStreamConverter streamConverter) : base(streamConverter) {
			FileName = fileName;
		}

		public string FileName { get; }

		protected override byte[] ReadData() {
			return File.Exists(FileName) ? File.ReadAllBytes(FileName) : null;
		}

		protected override void WriteData(byte[] data) {
			File.WriteAllBytes(FileName, data);
		}

		public override string ToString() {
			return FileName;
		}
	}

	/// <summary>A configuration held in memory; <see cref="Buffer"/> holds the bytes last written.</summary>
	public class BufferConfigurationLocation : ConfigurationLocation {
		private readonly string _Name;

		/// <param name="buffer">the stored bytes, or null for none</param>
		/// <param name="streamConverter">the converter</param>
		/// <param name="name">a name for messages</param>
		public BufferConfigurationLocation(byte[] buffer, IStreamConverter streamConverter, string name = null) : base(streamConverter) {
			Buffer = buffer;
			_Name = name;
		}

		public byte[] Buffer { get; private set; }

		protected override byte[] ReadData() {
			return Buffer;
		}

		protected override void WriteData(byte[] data) {
			Buffer = data;
		}

		public override string ToString() {
			return _Name ?? "buffer";
		}
	}
}
