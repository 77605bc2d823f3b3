// STAND-IN for the CefSharp browser engine (Chromium), which can't be had: its start-up settings and
// calls. The engine's native library is never loaded and the engine never starts.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CefSharp
{
    public static class Cef
    {
        /// <returns>Whether the engine started: never, there is none.</returns>
        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck, object browserProcessHandler)
        {
            return false;
        }

        public static void EnableHighDPISupport()
        {
        }
    }

    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; }
    }

    public abstract class CefSettingsBase
    {
        public string BrowserSubprocessPath { get; set; }
        public string LocalesDirPath { get; set; }
        public string ResourcesDirPath { get; set; }
        public string Locale { get; set; }
        public string CachePath { get; set; }

        private readonly Dictionary<string, string> commandLineArgs = new Dictionary<string, string>();

        public IDictionary<string, string> CefCommandLineArgs
        {
            get { return commandLineArgs; }
        }
    }

    /// <summary>A handle to the engine's native library (libcef.dll): never loaded, so always invalid.</summary>
    public class CefLibraryHandle : SafeHandle
    {
        public CefLibraryHandle(string path) : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return true;
        }
    }
}
