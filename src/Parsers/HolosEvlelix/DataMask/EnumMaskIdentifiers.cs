/*
 * Data mask identifiers, including a four-decimal characteristic variant and a broken
 * characteristic.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
	public enum EnumMaskIdentifiers
	{
		MeasurementPointMaskIdent,
		CharacteristicMaskIdent,
		CharacteristicWithFourDecimalPlacesMaskIdent,
		BrokenCharacteristicMaskIdent
	}
}
