// Stand-in for the maker's serialization library (Zenlelio.WELVIREL.PiWeb.Serialization.Xml): one XmlSerializer per type, made once.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml {
	public static class XmlSerializerRepository {
		private static readonly Dictionary<Type, XmlSerializer> _Serializers = new Dictionary<Type, XmlSerializer>();

		public static XmlSerializer GetXmlSerializer(Type type) {
			lock (_Serializers) {
				if (!_Serializers.TryGetValue(type, out var serializer))
					_Serializers[type] = serializer = new XmlSerializer(type);
				return serializer;
			}
		}
	}
}
