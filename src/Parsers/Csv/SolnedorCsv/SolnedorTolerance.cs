/*
 * Holds one fixed lower and upper tolerance along with its type, control-item flag and alignment
 * name, and answers tolerance queries directly from them.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	[System.Diagnostics.DebuggerDisplay("{_LowerTol} | {_UpperTol}")]
	class SolnedorTolerance
	{
		public SolnedorToleranceType Type;
		public bool ControlItem;
		public string AlignmentName;

		private readonly double? _LowerTol;
		private readonly double? _UpperTol;

		/// <summary>
		/// Leaves both bounds null.
		/// </summary>
		public SolnedorTolerance() { }
		public SolnedorTolerance(double? lowerTol, double? upperTol)
		{
			this._LowerTol = lowerTol;
			this._UpperTol = upperTol;
		}

		/// <summary>
		/// The base class ignores the requested type and map and returns its own values; the group
		/// subclass overrides these methods to look up members by name.
		/// </summary>
		public virtual double? GetLowerTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			return this._LowerTol;
		}

		public virtual double? GetUpperTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			return this._UpperTol;
		}

		public virtual bool IsControlItem(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			return this.ControlItem;
		}

		public virtual bool HasTolerance(SolnedorToleranceType type, Dictionary<string, SolnedorTolerance> toleranceMap)
		{
			return true;
		}

		/// <summary>
		/// A blank or whitespace-only name counts as absent.
		/// </summary>
		public virtual bool HasAlignmentName()
		{
			return !string.IsNullOrWhiteSpace(this.AlignmentName);
		}
	}
}
