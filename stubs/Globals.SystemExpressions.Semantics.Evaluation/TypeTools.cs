// Stand-in for the maker's system-expression engine (Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation): value conversions of the engine.
using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation {
	/// <summary>
	/// Converts values between the engine's data types, reading and writing texts with the given format.
	/// </summary>
	public static class TypeTools {
		/// <summary>
		/// Converts <paramref name="value"/> to a string, an int, a double or a DateTime. A null value converts
		/// to null (an empty attribute); a value that doesn't convert gives false.
		/// </summary>
		public static bool TryConvertValue( object value, SystemVarDataType dataType, FormatInformations formatInformations, out object result ) {
			result = null;
			if( value == null ) {
				return true;
			}

			formatInformations = formatInformations ?? new FormatInformations( CultureInfo.CurrentCulture );
			var provider = formatInformations.FormatProvider;
			switch( dataType ) {
				case SystemVarDataType.String:
					result = value is IFormattable formattable ? formattable.ToString( null, formatInformations.OutputFormatProvider ) : value.ToString();
					return true;

				case SystemVarDataType.Integer:
					if( value is int ) {
						result = value;
						return true;
					}

					if( value is string text ) {
						if( !int.TryParse( text.Trim(), NumberStyles.Integer, provider, out var parsed ) ) {
							return false;
						}

						result = parsed;
						return true;
					}

					if( TryToDouble( value, provider, out var number ) && number == Math.Floor( number ) && number >= int.MinValue && number <= int.MaxValue ) {
						result = (int)number;
						return true;
					}

					return false;

				case SystemVarDataType.Double:
					if( TryToDouble( value, provider, out var d ) ) {
						result = d;
						return true;
					}

					return false;

				case SystemVarDataType.DateTime:
					if( value is DateTime ) {
						result = value;
						return true;
					}

					if( value is string dateText && DateTime.TryParse( dateText.Trim(), provider, DateTimeStyles.None, out var date ) ) {
						result = date;
						return true;
					}

					return false;
			}

			return false;
		}

		/// <summary>
		/// Reads a value as a truth value: null is false, a number is true unless 0, a text "true"/"false" or
		/// a number as such, any other text is true unless empty.
		/// </summary>
		public static bool EvalAsBool( this object value ) {
			switch( value ) {
				case null:
					return false;
				case bool b:
					return b;
				case string text when bool.TryParse( text.Trim(), out var parsed ):
					return parsed;
				case string text when !TryToDouble( text, CultureInfo.InvariantCulture, out _ ):
					return text.Length > 0;
			}

			return !TryToDouble( value, CultureInfo.InvariantCulture, out var number ) || number != 0;
		}

		private static bool TryToDouble( object value, IFormatProvider provider, out double result ) {
			if( value is string text ) {
				return double.TryParse( text.Trim(), NumberStyles.Float, provider, out result );
			}

			try {
				result = Convert.ToDouble( value, provider );
				return true;
			}
			catch( Exception e ) when( e is InvalidCastException || e is FormatException || e is OverflowException ) {
				result = 0;
				return false;
			}
		}
	}
}
