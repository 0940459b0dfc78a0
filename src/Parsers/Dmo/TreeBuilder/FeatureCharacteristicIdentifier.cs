/*
 * Names a feature characteristic by a base name and an extension, plus a type index that defaults
 * to -1.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.TreeBuilder
{
	public class FeatureCharacteristicIdentifier
	{
		public FeatureCharacteristicIdentifier(string baseName, string extension, int typeIndex = -1, bool useBaseNameAsPrefix = true)
		{
			BaseName = baseName ?? throw new ArgumentNullException(nameof(baseName));
			Extension = extension ?? throw new ArgumentNullException(nameof(extension));
			TypeIndex = typeIndex;
			_UseBaseNameAsPrefix = useBaseNameAsPrefix;
		}

		public string BaseName { get; }
		public string Extension { get; }
		public int TypeIndex { get; }

		/// <summary>
		/// With the prefix flag set (the default), base "P" and extension "X" give "P.X". With it
		/// cleared, the result is "X".
		/// </summary>
		public string GetFullName()
		{
			if (!_UseBaseNameAsPrefix)
			{
				return Extension;
			}
			return BaseName + "." + Extension;
		}

		private readonly bool _UseBaseNameAsPrefix;
	}
}
