// STAND-IN for Vlc.DotNet (1.x) over libvlc (a renderer), which can't be had: the start-up context,
// the medias, the media states and the event types that Controls/VlcMediaPlayer uses. libvlc is never
// loaded; the settings are kept and nothing else happens.
using System;

namespace Vlc.DotNet.Core
{
    public static class VlcContext
    {
        /// <summary>The folder of libvlc's DLLs.</summary>
        public static string LibVlcDllsPath { get; set; }

        /// <summary>The folder of libvlc's plugins.</summary>
        public static string LibVlcPluginsPath { get; set; }

        private static readonly VlcStartupOptions startupOptions = new VlcStartupOptions();

        public static VlcStartupOptions StartupOptions
        {
            get { return startupOptions; }
        }

        public static void Initialize()
        {
        }

        public static void CloseAll()
        {
        }
    }

    public class VlcStartupOptions
    {
        private readonly VlcLogOptions logOptions = new VlcLogOptions();

        public bool IgnoreConfig { get; set; }

        public VlcLogOptions LogOptions
        {
            get { return logOptions; }
        }

        /// <param name="option">a libvlc command-line option, as "--no-video-title-show"</param>
        public void AddOption(string option)
        {
        }
    }

    public class VlcLogOptions
    {
        public bool LogInFile { get; set; }
        public bool ShowLoggerConsole { get; set; }
        public VlcLogVerbosities Verbosity { get; set; }
    }

    public enum VlcLogVerbosities
    {
        None,
    }

    public delegate void VlcEventHandler<TSender, TArgs>(TSender sender, VlcEventArgs<TArgs> e);

    public class VlcEventArgs<TArgs> : EventArgs
    {
    }
}

namespace Vlc.DotNet.Core.Medias
{
    public abstract class MediaBase : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>A media at a URL (rtsp://, http://, mms:// ...).</summary>
    public class LocationMedia : MediaBase
    {
        public LocationMedia(string location)
        {
        }
    }

    /// <summary>A media in a file.</summary>
    public class PathMedia : MediaBase
    {
        public PathMedia(string path)
        {
        }
    }
}

namespace Vlc.DotNet.Core.Interops.Signatures.LibVlc.Media
{
    public enum States
    {
        None,
        Ended,
        Error,
    }
}
