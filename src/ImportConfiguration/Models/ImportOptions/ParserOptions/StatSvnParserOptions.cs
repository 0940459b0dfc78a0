/*
 * StatSvn parser options add no settings to ParserOptionsBase. Its one member, Dispatch, passes
 * itself to the target, so the target's Call overload for StatSvnParserOptions handles it.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn;
// ReSharper disable InconsistentNaming

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class StatSvnParserOptions : ParserOptionsBase
    {
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}
