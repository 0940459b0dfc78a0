/*
 * Pairs a mask identifier with the ordered column fields that a line must fit.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
	public class DataMask
    {
        public List<FieldDescription> Fields;

        public EnumMaskIdentifiers Ident;
    }
}
