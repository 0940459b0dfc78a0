namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy
{
	/// <summary>
	/// Attribute keys the test dummy parser's default mapping fills.
	/// </summary>
	public enum TestDummyFeatures : ushort
	{
		CharacteristicName = 2002,
		Comment = 2900
	}
}
