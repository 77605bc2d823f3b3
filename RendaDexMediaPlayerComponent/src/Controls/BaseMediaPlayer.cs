/*
 * Decides which playback engine a media path should use and defines the members every player
 * control must supply. IsVLCPlay sends rtsp, http and mms URLs, and any extension missing from
 * WMPSupported, to VLC, and the rest to the Windows Media player. The static constructor writes
 * per-extension registry values once per process. Subclasses implement the abstract playback
 * members and report completion or failure through the two On methods.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Controls;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Controls
{
    public abstract class BaseMediaPlayer : UserControl
    {
        /// <summary>
        /// Runs once before the type is first used. The WMPSupported initializer has already run by
        /// then, so the loop sees the full list.
        /// </summary>
        static BaseMediaPlayer()
        {
            regMediaPlayer();
        }
        /// <summary>
        /// For each extension, opens or creates HKCU
        /// Software\Microsoft\MediaPlayer\Player\Extensions\&lt;ext&gt; and writes Permissions and
        /// Runtime as 1 only where they are absent, so existing values are kept and repeated calls
        /// change nothing.
        /// </summary>
        public static void regMediaPlayer()
        {
            try
            {
                string keyPath = @"Software\Microsoft\MediaPlayer\Player\Extensions";
                using (var extensionsKey = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    foreach (var extension in WMPSupported)
                    {
                        // A failure on one extension is swallowed so the remaining extensions are
                        // still processed; only a failure on the parent key is logged.
                        try
                        {
                            using (var key = extensionsKey.CreateSubKey(extension))
                            {
                                if (key.GetValue("Permissions") == null)
                                {
                                    key.SetValue("Permissions", 1);
                                }
                                if (key.GetValue("Runtime") == null)
                                {
                                    key.SetValue("Runtime", 1);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// Read by both the registry loop and IsVLCPlay, so an entry added here is registered and
        /// kept away from VLC. Entries must be lowercase with a leading dot to match
        /// Path.GetExtension on the lowercased path.
        /// </summary>
        public static string[] WMPSupported =
            {
                ".3gp",
                ".avi",
                ".mp4",
                ".mpg",
                ".rmvb",
                ".wmv",
                ".mov",
                ".qt",
                ".amr",
                ".3gpp",
                ".3g2",
                ".3gp2",
                ".rm",
                ".ram",
                ".rpm",
                ".rmx",
                ".mkv",
                ".ogm",
                ".dat",
                ".bsf",
                ".evo",
                ".mpeg",
                ".m2ts",
                ".tp",
                ".ts",
                ".ifo",
                ".vob",
                ".ratdvd",
                ".mpe",
                ".m1v",
                ".m2t",
                ".m2v",
                ".mpv2",
                ".mp2v",
                ".mts",
                ".trp",
                ".amv",
                ".csf",
                ".scm",
                ".smv",
                ".d2v",
                ".drc",
                ".divx",
                ".dsm",
                ".dsv",
                ".dsa",
                ".dss",
                ".flv",
                ".f4v",
                ".pmp",
                ".ivf",
                ".m4v",
                ".vp6",
                ".vp7",
                ".webm",
                ".vg2",
                ".asf",
                ".wmp",
                ".wm",
                ".wma"
            };
        public abstract string CurrentPlayPath { get; }

        public abstract TimeSpan NaturalDuration { get; }
        public abstract MediaStatus MediaStatus { get; }
        public event MediaEndEventHandle MediaEndEvent;
        /// <summary>
        /// Invokes MediaEndEvent with the given sender only when at least one handler is attached;
        /// with none it does nothing.
        /// </summary>
        public void OnMediaEndEvent(object sender)
        {
            if (this.MediaEndEvent != null) this.MediaEndEvent(sender);
        }
        public event MediaFailedEventHandle MediaFailedEvent;
        /// <summary>
        /// Same null-guarded pattern for MediaFailedEvent.
        /// </summary>
        public void OnMediaFailedEvent(object sender)
        {
            if (this.MediaFailedEvent != null) this.MediaFailedEvent(sender);
        }
        public abstract void PlayMedia(string path);
        public abstract void Play();
        public abstract void Pause();
        public abstract void Stop();
        /// <summary>
        /// 释放vlc资源，否则vlc控件一直被占用，无法继续打开视频文件
        /// </summary>
        public abstract void Release();
        public abstract void AddTime(float jump);
        public static bool IsVLCPlay(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ExSys("string.IsNullOrEmpty({0})", path);
            }
            var lower = path.ToLower();
            if (lower.StartsWith("rtsp://")) return true;
            if (lower.StartsWith("http://")) return true;
            if (lower.StartsWith("mms://")) return true;
            if (WMPSupported.Contains(System.IO.Path.GetExtension(lower))) return false;

            return true;
        }

        /// <summary>
        /// 当前播放路径是否使用VLC播放
        /// </summary>
        public bool CurrentPlayPathIsVlc => IsVLCPlay(this.CurrentPlayPath);


        /// <summary>
        /// 音量
        /// </summary>
        public virtual int Volume { get; set; }
    }
}
