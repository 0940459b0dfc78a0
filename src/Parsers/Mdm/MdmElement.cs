using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
	/// <summary>
	/// A measurement element of an MDM plan (PT, BPT, PHE, CIR or SLT) in the form the parser
	/// needs: its name, the alignments it belongs to (from its VARDEFs) and the conversion into a
	/// feature characteristic with one child per measured direction.
	/// </summary>
	public class MdmElement
	{
		private double[] _Position;
		private double[] _SurfaceNormal;
		private double? _Diameter;
		private double? _Width;
		private double? _Length;
		private double[] _Tolerance;

		/// <summary>
		/// Gets or sets the characteristic name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets the alignment names the element is measured in, by the name of the element (ZBELEMENT) they belong to.
		/// </summary>
		public Dictionary<string, List<string>> MdmElementAlignments { get; } = new Dictionary<string, List<string>>();

		/// <summary>
		/// Creates the element from a deserialized plan item; null for items that are no
		/// measurement elements (OPR, CSVIMP).
		/// </summary>
		public static MdmElement CreateFrom(object planItem)
		{
			switch (planItem)
			{
				case PtType pt:
					return Create(pt.name, pt.position, pt.surfacenormal, pt.Items);
				case BptType bpt:
					var bptElement = Create(bpt.name, bpt.position, bpt.surfacenormal, bpt.Items);
					bptElement._Diameter = bpt.diameterSpecified ? bpt.diameter : (double?)null;
					return bptElement;
				case PheType phe:
					var pheElement = Create(phe.name, phe.position, phe.surfacenormal, phe.Items);
					pheElement._Diameter = phe.diameterSpecified ? phe.diameter : (double?)null;
					return pheElement;
				case CirType cir:
					var cirElement = Create(cir.name, cir.midpoint, cir.surfacenormal, cir.Items);
					cirElement._Diameter = cir.diameter;
					return cirElement;
				case SltType slt:
					var sltElement = Create(slt.name, slt.midpoint, slt.surfacenormal, slt.Items);
					sltElement._Width = slt.widthSpecified ? slt.width : (double?)null;
					sltElement._Length = slt.lengthSpecified ? slt.length : (double?)null;
					return sltElement;
				default:
					return null;
			}
		}

		private static MdmElement Create(string name, double[] position, double[] surfaceNormal, VarTabType[] varTabs)
		{
			var element = new MdmElement
			{
				Name = name,
				_Position = position,
				_SurfaceNormal = surfaceNormal
			};

			foreach (var vardef in (varTabs ?? new VarTabType[0]).SelectMany(varTab => varTab.Items ?? new VardefType[0]))
			{
				if (vardef.zbelement == null)
				{
					continue;
				}

				if (!element.MdmElementAlignments.TryGetValue(vardef.zbelement, out var alignments))
				{
					alignments = new List<string>();
					element.MdmElementAlignments.Add(vardef.zbelement, alignments);
				}

				alignments.AddRange((vardef.alignments ?? new string[0]).Where(alignment => !alignments.Contains(alignment)));

				// The first tolerance given applies to all directions of the element.
				if (element._Tolerance == null && vardef.tolerance != null && vardef.tolerance.Length > 0)
				{
					element._Tolerance = vardef.tolerance;
				}
			}

			return element;
		}

		/// <summary>
		/// Builds the feature characteristic: position (2543-2545) and surface normal (2540-2542)
		/// transformed into model coordinates, and one child per direction (X, Y, Z and D, W, L
		/// where given) with its direction (2004), nominal value (2100) and tolerance (2110, 2111).
		/// Calculated values are rounded to the given number of decimal places.
		/// </summary>
		public InspectionPlanTreeItem ToItem(double[,] matrix, int decimalPlaces)
		{
			var item = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, Name);
			item.AddEntityRole(StandardEntityRoles.Feature);
			item.Attributes[2582] = "0";

			var position = Transform(matrix, _Position, true, decimalPlaces);
			var normal = Transform(matrix, _SurfaceNormal, false, decimalPlaces);
			if (normal != null)
			{
				item.Attributes[2540] = normal[0];
				item.Attributes[2541] = normal[1];
				item.Attributes[2542] = normal[2];
			}

			if (position != null)
			{
				item.Attributes[2543] = position[0];
				item.Attributes[2544] = position[1];
				item.Attributes[2545] = position[2];
				AddDirection(item, "X", position[0]);
				AddDirection(item, "Y", position[1]);
				AddDirection(item, "Z", position[2]);
			}

			if (_Diameter.HasValue)
			{
				AddDirection(item, "D", _Diameter.Value);
			}

			if (_Width.HasValue)
			{
				AddDirection(item, "W", _Width.Value);
			}

			if (_Length.HasValue)
			{
				AddDirection(item, "L", _Length.Value);
			}

			return item;
		}

		private void AddDirection(InspectionPlanTreeItem item, string direction, double nominalValue)
		{
			var child = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, item.Name + "." + direction);
			child.AddEntityRole(StandardEntityRoles.FeatureCharacteristic);
			child.Attributes[2004] = direction;
			child.Attributes[2100] = nominalValue;
			child.Attributes[2582] = "0";

			// One value is a symmetric tolerance, two are the lower and upper tolerance.
			if (_Tolerance != null)
			{
				child.Attributes[2110] = _Tolerance.Length > 1 ? _Tolerance[0] : -Math.Abs(_Tolerance[0]);
				child.Attributes[2111] = _Tolerance.Length > 1 ? _Tolerance[1] : Math.Abs(_Tolerance[0]);
			}

			item.AddChild(child);
		}

		private static double[] Transform(double[,] matrix, double[] vector, bool isPosition, int decimalPlaces)
		{
			if (vector == null || vector.Length < 3)
			{
				return null;
			}

			var result = new double[3];
			for (int row = 0; row < 3; row++)
			{
				var value = isPosition ? matrix[row, 3] : 0.0;
				for (int column = 0; column < 3; column++)
				{
					value += matrix[row, column] * vector[column];
				}

				result[row] = Math.Round(value, Math.Max(0, Math.Min(15, decimalPlaces)));
			}

			return result;
		}
	}
}
