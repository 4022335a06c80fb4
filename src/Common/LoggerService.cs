/*
 * Writes info messages through one NLog logger named after this class.
 */
namespace SmartText.Common
{
    public static class LoggerService
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static void LogInfo(string message)
        {
            Logger.Info(message);
        }
    }
}
