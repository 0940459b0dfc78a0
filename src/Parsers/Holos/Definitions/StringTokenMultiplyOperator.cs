/*
 * Token operator that multiplies a token's decimal string value by a fixed integer coefficient and
 * returns a new token built from the original with the result.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions
{




	public class StringTokenMultiplyOperator : ITokenOperator<string>
	{
		private readonly int _Coefficient;



		public StringTokenMultiplyOperator(int coefficient)
		{
			_Coefficient = coefficient;
		}



		public PiWeb.Common.Parsing.Readers.GeneralToken<string> Call(PiWeb.Common.Parsing.Readers.GeneralToken<string> token)
		{
			string caluld = ImportParserHelper.DecimalStringOperation(token.GetValue(), x => _Coefficient * x);
			return token.TokenProvider.CreateWithNewValueFrom(token, caluld);
		}
	}
}
