/*
 * Maps import message types onto ImportLog states.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    public static class ImportMessageTypeExtensions
    {
        public static LogState ToLogState(this ImportMessageType importMessageType)
        {
            switch (importMessageType)
            {
                case ImportMessageType.Info:
                    return LogState.Info;
                case ImportMessageType.Warning:
                    return LogState.Warning;
                case ImportMessageType.Error:
                    return LogState.Error;
                // Any value not listed above is logged as Info rather than rejected.
                default:
                    return LogState.Info;
            }
        }
    }
}
