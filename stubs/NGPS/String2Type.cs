// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS): finds a type by the name a service fault carries.
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS {
	public static class String2Type {
		/// <summary>The type with the (assembly-qualified or full) name, searched in the loaded assemblies; null when none has it.</summary>
		public static Type StringToType(string typeName) {
			if (string.IsNullOrEmpty(typeName))
				return null;
			return Type.GetType(typeName, false)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
		}
	}
}
