using System;
using System.Diagnostics;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// System commands run for the players.
    /// </summary>
    public static class system_cmd
    {
        /// <summary>
        /// Starts Internet Explorer's own clean-up (InetCpl.cpl ClearMyTracksByProcess): the temporary
        /// internet files (8), or with <paramref name="all"/> every browsing record (255). It does not wait.
        /// </summary>
        public static void ClearIEtempFolder(bool all)
        {
            try
            {
                var info = new ProcessStartInfo("RunDll32.exe", "InetCpl.cpl,ClearMyTracksByProcess " + (all ? 255 : 8))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (Process.Start(info))
                {
                }
            }
            catch (Exception ex)
            {
                NTrace.LogError(ex);
            }
        }
    }
}
