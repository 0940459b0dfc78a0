/*
 * One characteristic data line, cut by a characteristic mask, whose field values 1 to 7 become
 * these seven tokens. Every token is required non-null. FieldLexer fills whichever of Exceedance
 * and Tendency the last column does not hold with GeneralToken.Default, so consumers see a default
 * token rather than null. Accept passes the field to the visitor's Visit overload for this type.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	public class MeasurementCoordinateField : IHolosField
	{
		// PROPERTIES

		public GeneralToken<string> Extension { get; }

		public GeneralToken<string> Actual { get; }

		public GeneralToken<string> Nominal { get; }

		public GeneralToken<string> UpperTolerance { get; }

		public GeneralToken<string> LowerTolerance { get; }

		public GeneralToken<string> Deviation { get; }

		/// <summary>
		/// Holds the last column only when it parses as a number; otherwise Tendency holds it.
		/// </summary>
		public GeneralToken<string> Exceedance { get; }

		public GeneralToken<string> Tendency { get; }

		// CONSTRUCTORS

		public MeasurementCoordinateField(GeneralToken<string> extension, GeneralToken<string> actual, GeneralToken<string> nominal, GeneralToken<string> upperTolerance, GeneralToken<string> lowerTolerance, GeneralToken<string> deviation, GeneralToken<string> exceedance, GeneralToken<string> tendency)
		{
			if (extension == null)
				throw new ArgumentNullException(nameof(extension));

			if (actual == null)
				throw new ArgumentNullException(nameof(actual));

			if (nominal == null)
				throw new ArgumentNullException(nameof(nominal));

			if (upperTolerance == null)
				throw new ArgumentNullException(nameof(upperTolerance));

			if (lowerTolerance == null)
				throw new ArgumentNullException(nameof(lowerTolerance));

			if (deviation == null)
				throw new ArgumentNullException(nameof(deviation));

			if (exceedance == null)
				throw new ArgumentNullException(nameof(exceedance));

			if (tendency == null)
				throw new ArgumentNullException(nameof(tendency));

			Extension = extension;
			Actual = actual;
			Nominal = nominal;
			UpperTolerance = upperTolerance;
			LowerTolerance = lowerTolerance;
			Deviation = deviation;
			Exceedance = exceedance;
			Tendency = tendency;
		}

		// METHODS

		public void Accept(IHolosFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
