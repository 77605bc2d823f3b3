/*
 * Hosts libVLC playback in an image and exposes it through the BaseMediaPlayer contract. The
 * static constructor runs once before any instance exists. It points VlcContext at the VLC folder
 * under the application base directory, creates a default startup-options file if none exists, and
 * loads each non-blank line of that file as an option. Each instance creates a VlcControl whose
 * VideoSource is bound to ScreenImg, remembers the last requested path and its own MediaStatus,
 * and turns VLC's end-reached event into the base end or failed events.
 */
using NLog;
using NLog.Fluent;
using RendaDex.Media.Constant;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// VlcMediaPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class VlcMediaPlayer : BaseMediaPlayer
    {
        /// <summary>
        /// Created in the constructor; several members still check it for null and return zero-like
        /// defaults.
        /// </summary>
        private VlcControl mVlcControl = null;
        private string _sourcePath = null;
        /// <summary>
        /// Kept here rather than read from VLC, so it reflects the last call made on this player or
        /// the last end event.
        /// </summary>
        private MediaStatus _mediaStatus;

        static VlcMediaPlayer()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;

            string ini = System.IO.Path.Combine(basePath, "VLC\\StartupOptions.ini");
            // These paths are built by plain concatenation and rely on BaseDirectory ending with a
            // directory separator.
            VlcContext.LibVlcDllsPath = basePath + @"VLC" + "\\";
            VlcContext.LibVlcPluginsPath = basePath + @"VLC\plugins" + "\\";
            VlcContext.StartupOptions.IgnoreConfig = true;
            VlcContext.StartupOptions.LogOptions.LogInFile = true;
            VlcContext.StartupOptions.LogOptions.ShowLoggerConsole = true;
            VlcContext.StartupOptions.LogOptions.Verbosity = VlcLogVerbosities.None;
            // On first run the file is created with two default options, written in the system
            // default encoding that the reader below also uses.
            if (!File.Exists(ini))
            {
                string[] lines = { $"--no-video-title-show", "--no-snapshot-preview" };
                File.AppendAllLines(ini, lines, Encoding.Default);
            }
            using (var file = new StreamReader(ini, Encoding.Default))
            {
                string option;
                while ((option = file.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(option))
                        VlcContext.StartupOptions.AddOption(option);
                }
            }
            VlcContext.Initialize();
            VlcContext.CloseAll();
        }
        /// <summary>
        /// Replaces every top-level DLL in appPath with the DLLs found in dllPath, overwriting on a
        /// name clash. The source list is read before anything is deleted. appPath is joined to
        /// file names by concatenation, so it must end with a directory separator.
        /// </summary>
        public static void CopyDll(string appPath, string dllPath)
        {
            string[] files = Directory.GetFiles(dllPath, "*.dll", SearchOption.TopDirectoryOnly);
            foreach(var file in Directory.GetFiles(appPath, "*.dll", SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }
            foreach (string file in files)
            {
                FileInfo fi = new System.IO.FileInfo(file);
                File.Copy(file, appPath + fi.Name, true);
            }
        }
        /// <summary>
        /// Asks WMI for each processor's AddressWidth; with several processors the last value read
        /// wins. If the query fails or returns nothing, int.Parse of the empty string throws, the
        /// error is logged and 32 is returned.
        /// </summary>
        public static int GetOSBit()
        {
            try
            {
                String addressWidth = String.Empty;
                ConnectionOptions mConnOption = new ConnectionOptions();
                ManagementScope mMs = new ManagementScope("\\\\localhost", mConnOption);
                ObjectQuery mQuery = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mMs, mQuery);
                foreach (ManagementObject mObject in mSearcher.Get())
                {
                    addressWidth = mObject["AddressWidth"].ToString();
                }
                return int.Parse(addressWidth);
            }
            catch(Exception ex)
            {
                LogManger.log.Error(ex);
                return 32;
            }
           
        }
        
        public VlcMediaPlayer() : base()
        {
            InitializeComponent();
            mVlcControl = new VlcControl();
            Binding binding = new Binding();
            binding.Source = mVlcControl;
            binding.Path = new PropertyPath("VideoSource", new object[] { });
            // Binding ScreenImg.Source to the control's VideoSource property makes the image
            // follow whatever picture the control exposes.
            ScreenImg.SetBinding(Image.SourceProperty, binding);

            this.mVlcControl.EndReached += new VlcEventHandler<VlcControl, EventArgs>(VlcControl_EndReached);
        }

        private void VlcControl_EndReached(VlcControl sender, VlcEventArgs<EventArgs> e)
        {
            // The status is cleared first, whatever the outcome. The end event fires only when VLC
            // reports Ended and the failed event only when it reports Error; any other state
            // raises neither.
            _mediaStatus = Controls.MediaStatus.None;
            if (sender != null)
            {
                if (sender.State == Vlc.DotNet.Core.Interops.Signatures.LibVlc.Media.States.Ended)
                {
                    base.OnMediaEndEvent(this);
                }
                if (sender.State == Vlc.DotNet.Core.Interops.Signatures.LibVlc.Media.States.Error)
                {
                    base.OnMediaFailedEvent(this);
                }
            }
        }

        #region override
        public override int Volume
        {
            get
            {
                if (mVlcControl != null)
                    return this.mVlcControl.AudioProperties.Volume;
                    
                return 0;
            }

            set
            {
                mVlcControl.AudioProperties.Volume = value;
            }
        }

        public override void AddTime(float jump)
        {
            // Moves by jump seconds only while the current time is greater than the jump's size.
            // Otherwise a backward jump clamps to the start and a forward jump does nothing: at 3
            // s, jump -10 sets 0 s and jump +10 leaves the time unchanged.
            if (mVlcControl.Time > TimeSpan.FromSeconds(Math.Abs(jump)))
            {
                mVlcControl.Time += TimeSpan.FromSeconds(jump);
            }
            else
            {
                if (jump < 0)
                {
                    mVlcControl.Time = TimeSpan.FromSeconds(0);
                }
            }
        }

        public override void PlayMedia(string path)
        {
            try
            {
                RendaDex.Media.Constant.NTrace.LogAppMessage("Player", "切换文件=>{0}", new object[] { path });
                _sourcePath = path;
                if (mVlcControl != null)
                {
                    // Removes queued media starting from the end so the indices stay valid while
                    // items are deleted, and disposes each one. A failure on one item is swallowed
                    // so the rest are still cleared.
                    for (int i = mVlcControl.Medias.Count - 1; i >= 0; --i)
                    {
                        try
                        {
                            var item = mVlcControl.Medias[i];
                            mVlcControl.Medias.RemoveAt(i);
                            item.Dispose();
                        }
                        catch 
                        {
                        }
                    }
                    // Paths accepted by BaseMediaPlayer.IsVLCPlay are opened as LocationMedia; all
                    // other paths are opened as PathMedia.
                    if (BaseMediaPlayer.IsVLCPlay(path))
                    {
                        mVlcControl.Play(new Vlc.DotNet.Core.Medias.LocationMedia(path));
                    }
                    else
                    {
                        mVlcControl.Play(new Vlc.DotNet.Core.Medias.PathMedia(path));
                    }
                    // Reached only when Play returns normally; an exception skips this line and is
                    // only logged, so the earlier status is kept.
                    _mediaStatus = Controls.MediaStatus.Running;
                }
            }
            catch (Exception ex)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }

        }

        public override void Play()
        {
            if (mVlcControl != null)
            {
                _mediaStatus = Controls.MediaStatus.Running;
                mVlcControl.Play();
            }
        }

        public override void Pause()
        {
            // Skipped while VLC already reports paused, so the status changes only on a real
            // transition.
            if (mVlcControl != null && !mVlcControl.IsPaused)
            {
                _mediaStatus = Controls.MediaStatus.Paused;
                mVlcControl.Pause();
            }
        }


        public override void Stop()
        {
            if (mVlcControl != null)
            {
                _mediaStatus = Controls.MediaStatus.Stopped;
                mVlcControl.Stop();
            }
        }

        public override string CurrentPlayPath
        {
            get
            {
                return _sourcePath;
            }
        }

        public override Controls.MediaStatus MediaStatus
        {
            get
            {
                return _mediaStatus;
            }
        }

        public override TimeSpan NaturalDuration
        {
            get
            {
                if (mVlcControl != null)
                    return mVlcControl.Duration;
                return TimeSpan.FromSeconds(0);
            }
        }

        public override void Release()
        {
        }
        #endregion
        /// <summary>
        /// The playback position as reported by the control; reads zero when no control exists.
        /// </summary>
        public float Position
        {
            get
            {
                if (mVlcControl != null)
                {
                    return mVlcControl.Position;
                }
                return 0;
            }
            set
            {
                mVlcControl.Position = value;
            }
        }
    }
}
