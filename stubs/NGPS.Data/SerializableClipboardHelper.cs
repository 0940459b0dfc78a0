// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data): copies values and enum values through the clipboard, each under a format named after its type.
using System;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.NGPS.Data {
	public static class SerializableClipboardHelper {
		public interface IContainer : IDisposable {
			void Add(object value);
			void AddEnum(Enum value);
		}

		/// <summary>Collects values; they go to the clipboard together when disposed.</summary>
		private class Container : IContainer {
			private readonly DataObject _Data = new DataObject();

			public void Add(object value) {
				_Data.SetData(DataFormat(value.GetType()), JsonConvert.SerializeObject(value));
			}

			public void AddEnum(Enum value) {
				_Data.SetData(EnumFormat(value.GetType()), value.ToString());
			}

			public void Dispose() {
				Clipboard.SetDataObject(_Data, true);
			}
		}

		private static string DataFormat(Type type) => "SerializableClipboardHelper.Data." + type.FullName;
		private static string EnumFormat(Type type) => "SerializableClipboardHelper.Enum." + type.FullName;

		public static IContainer StoreMultipleObjects() {
			return new Container();
		}

		public static bool HasDataFor<T>() {
			return Clipboard.ContainsData(DataFormat(typeof(T)));
		}

		public static T GetData<T>() {
			return Clipboard.GetData(DataFormat(typeof(T))) is string json ? JsonConvert.DeserializeObject<T>(json) : default(T);
		}

		public static bool HasEnum(Type enumType) {
			return Clipboard.ContainsData(EnumFormat(enumType));
		}

		public static T? GetEnum<T>() where T : struct {
			return Clipboard.GetData(EnumFormat(typeof(T))) is string text && Enum.TryParse(text, out T value) ? value : (T?)null;
		}
	}
}
