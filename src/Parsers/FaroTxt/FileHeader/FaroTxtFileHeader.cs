/*
 * Keeps header variables in the order they were read; lookup returns the first one whose name
 * matches exactly and case-sensitively, or null when none does.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileHeader
{
    using System.Collections.Generic;
    using System.Linq;

    public class FaroTxtFileHeader : List<FaroTxtHeaderVariable>
    {
        public FaroTxtHeaderVariable GetHeaderVariableByName(string name)
        {
            return this.FirstOrDefault(variable => variable.Name.Value.Equals(name));
        }
    }
}
