/*
 * Abstract parser-options root with a tracing flag; each subclass must implement Dispatch.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public abstract class ParserOptionsBase : IParserOptionsDispatcher
    {
        public bool TracingEnabled { get; set; }

        public abstract void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget);
    }
}
