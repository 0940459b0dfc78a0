/*
 * Configures the Evlelix dialect of the CSV parser with the SolnedorAlignmentParserNone alignment
 * parser, a default tolerance of -5 to 5 and fixed dialect flags. Left and right names are
 * mirrored by swapping an L or R, and every path element gets an extension inserted before its
 * last dot. Mirroring is skipped when it is disabled or when the name ends with a configured
 * non-mirrorable suffix.
 */
#region １．Ｕｓｉｎｇ　Ｓｔａｔｅｍｅｎｔｓ　Ａｎｄ　Ｎａｍｅｓｐａｃｅ　Ｄｅｆｉｎｉｔｉｏｎｓ

using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.None;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Evlelix
{
	internal class SolnedorCsvParserEvlelix : SolnedorCsvParser
	{
		/// <summary>
		/// Name suffixes that block mirroring of a matching characteristic; NeedMirror compares
		/// them case-insensitively.
		/// </summary>
		private readonly string[] _NonMirrorableCharacteristics;

		#region ２．Ｃｏｎｓｔｒｕｃｔｏｒｓ

		public SolnedorCsvParserEvlelix(bool mirrorCharacteristics, string[] nonMirrorableCharacteristics) : base(mirrorCharacteristics, new SolnedorAlignmentParserNone())
		{
			_NonMirrorableCharacteristics = nonMirrorableCharacteristics;
			// Sets the inherited default tolerance to the symmetric band from -5 to 5.
			DefaultTolerance               = new SolnedorTolerance(-5, 5);
		}

		#endregion

		#region ３．Ｐｕｂｌｉｃ　Ｐｒｏｐｅｒｔｉｅｓ

		public override bool AlwaysAddCoordinates                => true;
		public override bool CorrectCharacteristicsWithoutDirection => true;
		public override bool MeasuredValuesAreAbsolute           => true;
		public override bool AddCharacteristicsWithoutTolerances => true;

		public override bool CharacteristicsMeasuredOnBothSides => false;

		#endregion

		#region ４．Ｐｕｂｌｉｃ　Ｍｅｔｈｏｄｓ

		/// <summary>
		/// Builds a new path in which every element, parents included, gets the extension before
		/// its last dot, or at its end if it has no dot: with extension "_M", "P1.X" becomes
		/// "P1_M.X" and "P1" becomes "P1_M".
		/// </summary>
		public override PathInformation AdjustPath(PathInformation characteristicPath, string extension)
		{
			var adjustedPath = new PathInformation();
			foreach (var pathElement in characteristicPath)
			{
				PathElement pe;
				var dotInd = pathElement.Value.LastIndexOf('.');
				if (dotInd < 0)
				{
					pe = new PathElement(pathElement.Type, pathElement.Value + extension);
				}
				else
				{
					var changedValue = pathElement.Value.Substring(0, dotInd) + extension + pathElement.Value.Substring(dotInd, pathElement.Value.Length - dotInd);
					pe = new PathElement(pathElement.Type, changedValue);
				}

				adjustedPath = PathInformation.Combine(adjustedPath, pe);
			}

			return adjustedPath;
		}

		public override string MirrorName(string name, string mirrorExtension = null)
		{
			if (string.IsNullOrEmpty(name))
			{
				return name;
			}

			// With no dot, the last character is swapped; with a dot, the character before the dot
			// is examined.
			var position = name.LastIndexOf('.');
			if (position < 0)
			{
				// Only a final L or R, in either case, is swapped, and the replacement is written
				// in upper case: "AL" becomes "AR", "al" becomes "aR", and "AX" stays unchanged.
				var suffix = name.Substring(name.Length - 1, 1);
				if (string.Equals(suffix, "L", StringComparison.OrdinalIgnoreCase))
				{
					suffix = "R";
				}
				else if (string.Equals(suffix, "R", StringComparison.OrdinalIgnoreCase))
				{
					suffix = "L";
				}

				name = name.Substring(0, name.Length - 1) + suffix;
			}
			else
			{
				// The character just before the dot is swapped: "AL.x" becomes "AR.x".
				var start = Math.Max(position - 1, 0);
				// A dot at index 0 gives start 0 and an empty suffix, so such names come back
				// unchanged.
				var suffix = name.Substring(start, position - start);
				if (string.Equals(suffix, "L", StringComparison.OrdinalIgnoreCase))
				{
					suffix = "R";
				}
				else if (string.Equals(suffix, "R", StringComparison.OrdinalIgnoreCase))
				{
					suffix = "L";
				}

				name = name.Substring(0, start) + suffix + name.Substring(position, name.Length - position);
			}


			return name;
		}

		public override bool IsLeftCharacteristic(InspectionPlanBase item)
		{
			// Only the final character is checked, so "AL.x" does not count as left here, even
			// though MirrorName would swap it.
			return item.Path.Name.EndsWith("l", StringComparison.OrdinalIgnoreCase);
		}

		public override bool IsRightCharacteristic(InspectionPlanBase item)
		{
			return item.Path.Name.EndsWith("r", StringComparison.OrdinalIgnoreCase);
		}

		public override bool NeedMirror(InspectionPlanCharacteristic characteristic)
		{
			var toMirror = MirrorCharacteristics;
			if (!toMirror)
			{
				return false;
			}

			foreach (var nonMirrorableCharacteristic in _NonMirrorableCharacteristics)
			{
				// A case-insensitive suffix match of Path.Name against any configured entry
				// disables mirroring, and the loop stops at the first match.
				if (characteristic.Path.Name.EndsWith(nonMirrorableCharacteristic, StringComparison.OrdinalIgnoreCase))
				{
					toMirror = false;
					break;
				}
			}

			return toMirror;
		}

		#endregion
	}
}
