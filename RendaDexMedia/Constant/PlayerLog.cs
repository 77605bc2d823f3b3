using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The play statistics (what was shown, how long) and the interaction log (what was touched), one
    /// tab-separated line per entry in Log\Statistic\{date}.log and Log\Interaction\{date}.log. A day's
    /// file stops growing at logSize kilobytes (PlayerConfig.LogSize); 0 writes nothing.
    /// </summary>
    public static class PlayerLog
    {
        private static readonly object sync = new object();

        /// <summary>Line: time, type, program id, source, milliseconds shown.</summary>
        public static void Statistic_WriteLog(int logSize, string type, string programId, string src, int durationMs = 0)
        {
            Write("Statistic", logSize, type, programId, src, durationMs.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Line: time, type, program id, element name, the details joined by commas.</summary>
        public static void InteractionInfo_WriteLog(int logSize, string type, string programId, string name, params object[] detail)
        {
            Write("Interaction", logSize, type, programId, name, detail == null ? "" : string.Join(",", detail));
        }

        private static void Write(string kind, int logSize, params string[] fields)
        {
            if (logSize <= 0)
            {
                return;
            }
            DateTime now = DateTime.Now;
            string folder = Path.Combine(FileHelper.LogFolder, kind);
            string path = Path.Combine(folder, now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
            string line = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t"
                + string.Join("\t", fields.Select(f => (f ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')))
                + Environment.NewLine;
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(folder);
                    var file = new FileInfo(path);
                    if (file.Exists && file.Length >= logSize * 1024L)
                    {
                        return;
                    }
                    File.AppendAllText(path, line, Encoding.UTF8);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                NTrace.LogError(ex);
            }
        }
    }
}
