namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes
{
	public static class Constants
	{
		/// <summary>
		/// Parser definition names; they equal the import formats' register keys.
		/// </summary>
		public static class ParserDefinitionNames
		{
			public const string Datamyte = "Datamyte";
			public const string Dmo = "Dmo";
		}
	}
}
