/*
 * QdbImage parser options carry a single QdbImageFragment beside the base settings. Dispatch
 * passes the object to the target's matching Call overload.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class QdbImageParserOptions : ParserOptionsBase
    {
        public QdbImageParserOptions()
        {
            // Creating the fragment here means a new instance never has a null QdbImageFragment.
            QdbImageFragment = new QdbImageFragment();
        }

        public QdbImageFragment QdbImageFragment { get; set; }

        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}
