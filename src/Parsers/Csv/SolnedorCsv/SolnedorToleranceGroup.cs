/*
 * Resolves tolerance queries through a list of member names instead of stored values. Each query
 * walks the names in order and takes the first one that is present in the map with an entry of the
 * requested type. It then asks that entry the same question, passing on the same type and map.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	class SolnedorToleranceGroup : SolnedorTolerance
	{
		private readonly string[] _Tolerances;

		public SolnedorToleranceGroup(string[] tolerances)
		{
			this._Tolerances = tolerances;
		}

		public string[] Tolerances => this._Tolerances;


		/// <summary>
		/// For example, with names ["A","B"], where A has another type and B has the requested type
		/// with lower 0.1, the result is 0.1. If no name matches, or the list is empty, the result
		/// is null.
		/// </summary>
		public override double? GetLowerTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			double? result = null;

			foreach (string tolerance in this._Tolerances)
			{
				if (toleranceMap.ContainsKey(tolerance) && toleranceMap[tolerance].Type == type)
				{
					result = toleranceMap[tolerance].GetLowerTolerance(type, toleranceMap);
					break;
				}
			}

			return result;
		}

		public override double? GetUpperTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			double? result = null;

			foreach (string tolerance in this._Tolerances)
			{
				if (toleranceMap.ContainsKey(tolerance) && toleranceMap[tolerance].Type == type)
				{
					result = toleranceMap[tolerance].GetUpperTolerance(type, toleranceMap);
					break;
				}
			}

			return result;
		}

		public override bool IsControlItem(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			bool result = false;

			foreach (string tolerance in this._Tolerances)
			{
				if (toleranceMap.ContainsKey(tolerance) && toleranceMap[tolerance].Type == type)
				{
					result = toleranceMap[tolerance].IsControlItem(type, toleranceMap);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true as soon as one matching member exists, without asking that member's own
		/// HasTolerance.
		/// </summary>
		public override bool HasTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			bool result = false;

			foreach (string tolerance in this._Tolerances)
			{
				if (toleranceMap.ContainsKey(tolerance) && toleranceMap[tolerance].Type == type)
				{
					result = true;
					break;
				}
			}

			return result;
		}
	}
}
