using BepInEx.Logging;

namespace SpeedLimiter
{
    /// <summary>
    /// A static logging class to avoid the need to pass around ManualLogSource from BepInEx, or a reference to BaseUnityPlugin from MMHook.
    /// </summary>
    internal static class Log
    {
        // have a reference to be able to log to the log file
        private static ManualLogSource _logSource;

        /// <summary>
        /// Set the source of the logger. Done like this rather than in constructor to allow for easy setting from BaseUnityPlugin instances using Logger property.
        /// </summary>
        /// <param name="logSource"></param>
        internal static void Init(ManualLogSource logSource)
        {
            // Must run before any other Log call, because the helpers below use _logSource without
            // a null check.
            _logSource = logSource;
        }

        internal static void Debug(object data) => _logSource.LogDebug(data);

        internal static void Error(object data) => _logSource.LogError(data);

        internal static void Fatal(object data) => _logSource.LogFatal(data);

        internal static void Info(object data) => _logSource.LogInfo(data);

        internal static void Message(object data) => _logSource.LogMessage(data);

        internal static void Warning(object data) => _logSource.LogWarning(data);
    }
}
