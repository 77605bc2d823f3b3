using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The program's log, on NLog: one logger per application tag, written to Log\{tag}\{date}.log.
    /// </summary>
    public static class NTrace
    {
        /// <summary>The tag of the untagged calls.</summary>
        public const string DefaultTag = "Player";

        /// <summary>
        /// Makes sure the logs of <paramref name="appName"/> go to a file. A loaded NLog.config
        /// decides by itself; without one the file target is added here.
        /// </summary>
        public static void AddFileListeners(string appName)
        {
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
            if (config.FindTargetByName(appName) != null || config.LoggingRules.Count > 0)
            {
                return;
            }
            var target = new FileTarget(appName)
            {
                FileName = Path.Combine(FileHelper.LogFolder, appName, "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}",
                Encoding = System.Text.Encoding.UTF8,
            };
            config.AddTarget(target);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, target, appName);
            LogManager.Configuration = config;
        }

        public static void LogAppMessage(string appName, string format, params object[] args)
        {
            LogManager.GetLogger(appName).Info(Format(format, args));
        }

        public static void LogAppError(string appName, Exception ex)
        {
            LogManager.GetLogger(appName).Error(ex, ex == null ? null : ex.Message);
        }

        public static void LogAppError(string appName, string format, params object[] args)
        {
            LogManager.GetLogger(appName).Error(Format(format, args));
        }

        public static void LogError(Exception ex)
        {
            LogAppError(DefaultTag, ex);
        }

        public static void LogMessage(string message)
        {
            LogAppMessage(DefaultTag, message);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
