/*
 * Yields an item's attributes as ushort keys paired with GeneralToken<string> values; the
 * IEnumerable type does not rule out duplicate keys.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
	public interface IWeldetroAttributeItem
	{
		IEnumerable<KeyValuePair<ushort, GeneralToken<string>>> GetAttributes();
	}
}
