// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Xml): objects that write and read themselves as XML elements.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml {
	public interface ISerializable {
		void Serialize(IWritableNode node);
		/// <summary>Reads one child element; false when its name is unknown.</summary>
		bool Deserialize(IReadableNode node);
	}

	public interface IReadableNode {
		string Name { get; }
		int ReadIntegerElement();
		string ReadStringElement();
		T ReadEnumElement<T>() where T : struct;
	}

	public interface IWritableNode {
		void WriteIntegerElement(string name, int value);
		void WriteStringElement(string name, string value);
		void WriteEnumElement<T>(string name, T value) where T : struct;
	}
}
