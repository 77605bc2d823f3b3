using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Gives memory back: a full garbage collection, then (on Windows) a trim of the working set.
    /// </summary>
    public static class system_clear
    {
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumSize, IntPtr maximumSize);

        public static void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    SetProcessWorkingSetSize(process.Handle, (IntPtr)(-1), (IntPtr)(-1));
                }
            }
        }
    }
}
