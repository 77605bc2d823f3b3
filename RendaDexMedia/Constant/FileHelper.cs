using System;
using System.IO;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Files of the program folder: temporary files, log folder clean-up, exclusive-access tests.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>Days a log file is kept by <see cref="DeleteLogFolder"/>.</summary>
        public const int LogKeepDays = 30;

        /// <summary>The program folder, with a trailing separator.</summary>
        public static string AssemblyFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The folder of the log files that NTrace writes.</summary>
        public static string LogFolder
        {
            get { return Path.Combine(AssemblyFolder, "Log"); }
        }

        /// <summary>The program's temporary folder (created when missing).</summary>
        public static string GetTempFolder()
        {
            string folder = Path.Combine(AssemblyFolder, "temp");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new unique path in the temporary folder, without extension.</summary>
        public static string GetTempFile()
        {
            return Path.Combine(GetTempFolder(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>True when nobody else holds the file open.</summary>
        public static bool CanNonShareAccess(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                DeleteFile(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes the log files older than <see cref="LogKeepDays"/> days.</summary>
        public static void DeleteLogFolder()
        {
            if (!Directory.Exists(LogFolder))
            {
                return;
            }
            DateTime limit = DateTime.Now.AddDays(-LogKeepDays);
            foreach (string file in Directory.GetFiles(LogFolder, "*", SearchOption.AllDirectories))
            {
                if (File.GetLastWriteTime(file) < limit)
                {
                    TryDeleteFile(file);
                }
            }
        }
    }
}
