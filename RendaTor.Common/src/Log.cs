using NLog;

namespace RendaTor.Common
{
    /// <summary>
    /// Application log over NLog.
    /// </summary>
    public static class Log
    {
        private static readonly Logger Logger = LogManager.GetLogger("RendaTor");

        public static void Debug(string message) => Logger.Debug(message);
    }
}
