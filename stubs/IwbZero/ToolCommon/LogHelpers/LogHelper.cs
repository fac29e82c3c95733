// Stands in for the IwbZero framework: logging on behalf of a caller.
using System;

namespace IwbZero.ToolCommon.LogHelpers
{
    public static class LogHelper
    {
        public static void LogDebug(object source, string message) =>
            Abp.Logging.LogHelper.Logger.Debug(Name(source) + ": " + message);

        public static void LogError(object source, Exception ex) =>
            Abp.Logging.LogHelper.Logger.Error(Name(source) + ": " + ex.Message, ex);

        private static string Name(object source) => source?.GetType().FullName;
    }
}
