/*
 * Plays media through a WPF MediaElement that is created in code and added to the grid, behind the
 * BaseMediaPlayer contract. PlayMedia sets the source and starts playback; Play, Pause and Stop
 * record a MediaStatus before driving the element. MediaElement events fill in the duration when
 * media opens, and reset the status while raising the base end or failed events. Position reads
 * and writes are marshalled onto the dispatcher thread and take effect only while the status is
 * Running.
 */
using RendaDex.Media.PlayerComponent.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// WindowsMediaPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class WindowsMediaPlayer : BaseMediaPlayer
    {
        private MediaElement WMPlayer;
        private string _sourcePath = null;
        /// <summary>
        /// Cached when media opens, because the element's own NaturalDuration has no time span
        /// before that point.
        /// </summary>
        private TimeSpan _naturalDuration;
        private MediaStatus _mediaStatus;

        /// <summary>
        /// 对象的声音。值的范围为0到100，默认值为50。
        /// </summary>
        public override int Volume
        {
            get
            {
                // MediaElement uses a 0 to 1 scale; for example, 50 is stored as 0.5, and 0.5
                // reads back as 50 after rounding.
                return (int)Math.Round(WMPlayer.Volume * 100.0);
            }
            set
            {
                WMPlayer.Volume = value / 100.0;
            }
        }

        public override TimeSpan NaturalDuration
        {
            get
            {
                return _naturalDuration;
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public WindowsMediaPlayer() : base()
        {
            InitializeComponent();
            BeginInit();
            this.WMPlayer = new MediaElement();
            WMPlayer.Stretch = System.Windows.Media.Stretch.Fill;
            grid.Children.Add(this.WMPlayer);
            EndInit();

            _mediaStatus = MediaStatus.None;
            // With manual loaded behaviour the element plays only when Play is called, which
            // PlayMedia and Play rely on.
            WMPlayer.LoadedBehavior = MediaState.Manual;
            WMPlayer.MediaEnded += WMPlayer_MediaEnded;
            WMPlayer.MediaFailed += WMPlayer_MediaFailed;
            WMPlayer.MediaOpened += WMPlayer_MediaOpened;
        }

        private void WMPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reading TimeSpan throws when the media has no fixed duration; the error is
                // logged and the previous value is kept.
                _naturalDuration = WMPlayer.NaturalDuration.TimeSpan;
            }
            catch (Exception ex)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }
               
        }

        private void WMPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            _mediaStatus = MediaStatus.None;
            OnMediaFailedEvent(this);
        }

        private void WMPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            _mediaStatus = MediaStatus.None;
            OnMediaEndEvent(this);
            
        }

        public override void AddTime(float jump)
        {
            // Jumps only when the media has a known duration longer than the jump's size, such as
            // 15 s in a 120 s clip. Otherwise a backward jump resets to the start and a forward
            // jump is ignored; for example, jump -10 in an 8 s clip sets 0 s.
            if (WMPlayer.NaturalDuration.HasTimeSpan && WMPlayer.NaturalDuration.TimeSpan > TimeSpan.FromSeconds(Math.Abs(jump)))
            {
                WMPlayer.Position += TimeSpan.FromSeconds(jump);
            }
            else
            {
                if (jump < 0)
                {
                    WMPlayer.Position = TimeSpan.FromSeconds(0);
                }
            }
        }

        public override void PlayMedia(string path)
        {
            try
            {
                // Memory is flushed before each switch. The path is recorded even when it is not a
                // valid absolute URI, in which case nothing is played.
                Constant.system_clear.FlushMemory();
                _sourcePath = path;
                Uri src;

                if (Uri.TryCreate(path, UriKind.Absolute, out src))
                {
                    _mediaStatus = MediaStatus.Running;
                    WMPlayer.Source = src;
                    WMPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }
        }

        public override void Play()
        {
            // Does nothing until PlayMedia has recorded a path.
            if (string.IsNullOrEmpty(_sourcePath))
                return;
            _mediaStatus = MediaStatus.Running;
            WMPlayer.Play();
        }

        public override void Pause()
        {
            _mediaStatus = MediaStatus.Paused;
            WMPlayer.Pause();
        }

        public override void Stop()
        {
            try
            {
                _mediaStatus = MediaStatus.Stopped;
                WMPlayer.Stop();
                // Close follows Stop and closes the underlying media; any failure is logged
                // instead of thrown.
                WMPlayer.Close();
            }
            catch (Exception ex)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }
        }

        public override void Release()
        {
            try
            {
                Constant.system_clear.FlushMemory();
            }
            catch
            {
            }
        }

        public override string CurrentPlayPath
        {
            get
            {
                return _sourcePath;
            }
        }

        public override MediaStatus MediaStatus
        {
            get
            {
                return _mediaStatus;
            }
        }

        #region Position
        /// <summary>
        /// The last position read or written; the Position getter returns it whenever a fresh read
        /// is skipped.
        /// </summary>
        private TimeSpan wm_Position;

        private void SetWMPosition(TimeSpan pos)
        {
            // Position changes are dropped unless the status is Running, so a paused or stopped
            // player ignores seeks.
            if (WMPlayer == null || _mediaStatus !=MediaStatus.Running )
                return;
            if (Thread.CurrentThread == this.Dispatcher.Thread)
            {
                this.wm_Position = pos;
                this.WMPlayer.Position = pos;
            }
            else
            {
                // When called from another thread, the method calls itself again synchronously on
                // the dispatcher thread, where the element may be accessed.
                CB_SetPOSITION d = new CB_SetPOSITION(SetWMPosition);
                this.Dispatcher.Invoke(d, pos);
            }
        }
        private void GetWMPosition()
        {
            // When the status is not Running the cache is left unchanged, so the getter returns
            // the last known position.
            if (WMPlayer == null || _mediaStatus != MediaStatus.Running)
                return;
            try
            {
                if (Thread.CurrentThread == this.Dispatcher.Thread)
                {
                    wm_Position = WMPlayer.Position;
                }
                else
                {
                    Constant.CB d = new Media.Constant.CB(GetWMPosition);
                    this.Dispatcher.Invoke(d);
                }
            }
            catch (Exception ex)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }
        }
        public TimeSpan Position
        {
            get
            {
                GetWMPosition();
                return this.wm_Position;
            }
            set
            {
                SetWMPosition(value);
            }
        }
        /// <summary>
        /// Delegate used to marshal SetWMPosition onto the dispatcher thread.
        /// </summary>
        private delegate void CB_SetPOSITION(TimeSpan pos);
        #endregion
    }
}
