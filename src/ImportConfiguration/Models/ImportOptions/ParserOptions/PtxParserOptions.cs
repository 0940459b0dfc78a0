/*
 * Ptx parser options add no settings to ParserOptionsBase. Its one member, Dispatch, passes itself
 * to the target, so the target's Call overload for PtxParserOptions handles it.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ptx;
// ReSharper disable InconsistentNaming

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class PtxParserOptions : ParserOptionsBase
    {
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}
