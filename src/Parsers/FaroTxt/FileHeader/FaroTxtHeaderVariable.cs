/*
 * Pairs the name and value tokens of one header line. The string and Has properties read through
 * the tokens, so both tokens must be set before they are used.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileHeader
{
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;

	public class FaroTxtHeaderVariable
	{
		public GeneralToken<string> Name { get; set; }

		public GeneralToken<string> Value { get; set; }

		public string NameAsString => Name.Value;

		public string ValueAsString => Value.Value;

		public bool HasName => !Name.Value.IsNullOrEmpty();

		public bool HasValue => !Value.Value.IsNullOrEmpty();
	}
}
