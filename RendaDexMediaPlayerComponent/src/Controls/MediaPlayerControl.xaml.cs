/*
 * Hosts at most one playback child in MainPanel and switches between VLC and Windows Media players
 * based on BaseMediaPlayer.IsVLCPlay for the current Source. PlayerFile_forchangeSource is the
 * central routine. It creates a player when none exists, resumes when the source is unchanged, and
 * reuses the player when the engine type matches. Otherwise it clears the panel and builds the
 * other type. The volume field carries the level into each new player, and player end and failure
 * events are forwarded to SendOverEvent with a failure flag.
 */
using System;
using System.Windows.Controls;

using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 视频系统的媒体播放器
    /// 是一个母板，根据需求确定使用Vlc.Media或者Wpf.Media
    /// </summary>
    public partial class MediaPlayerControl : AdBaseControl
    {
        /// <summary>
        /// Last level set through Volume, kept so a player created later starts at the same level.
        /// </summary>
        int volume;
        #region 变量

        /// <summary>
        /// Derives the player from the panel rather than storing it. The result is null unless
        /// there is exactly one child, and ExSys is thrown if that child is neither player type.
        /// Everything below depends on this single-child rule.
        /// </summary>
        BaseMediaPlayer mMediaPlayer
        {
            get
            {
                if (this.MainPanel.Children.Count != 1) return null;
               
                if (this.MainPanel.Children[0] is VlcMediaPlayer)
                {
                    return (this.MainPanel.Children[0] as VlcMediaPlayer);
                }
                if (this.MainPanel.Children[0] is WindowsMediaPlayer)
                {
                    return (this.MainPanel.Children[0] as WindowsMediaPlayer);
                }
                throw new ExSys($"Unknow your media player control!");
            }
        }
        public MediaStatus MediaStatus => mMediaPlayer.MediaStatus;
        #endregion
        #region Method
        /// <summary>
        /// Any exception here, including the ExSys throws below, is logged and not rethrown, so
        /// callers never see the failure.
        /// </summary>
        public void PlayerFile_forchangeSource()
        {
            try
            {
                if (string.IsNullOrEmpty(base.Source))
                {
                    return;
                }
                if (this.mMediaPlayer == null)
                {
                    BaseMediaPlayer newPlayer = null;
                    // Engine choice for a fresh player. Volume is applied before PlayMedia so
                    // playback starts at the cached level.
                    if (BaseMediaPlayer.IsVLCPlay(base.Source))
                    {
                        newPlayer = new VlcMediaPlayer();
                    }
                    else
                    {
                        newPlayer = new WindowsMediaPlayer();
                    }
                    newPlayer.MediaEndEvent += new MediaEndEventHandle(this.MediaPlayer_MediaEndEvent);
                    newPlayer.MediaFailedEvent += new MediaFailedEventHandle(this.MediaPlayer_MediaFailedEvent);
                    this.MainPanel.Children.Add(newPlayer);
                    newPlayer.Volume = this.volume;
                    newPlayer.PlayMedia(base.Source);
                    newPlayer.Play();
                }
                else
                {
                    if (string.IsNullOrEmpty(this.mMediaPlayer.CurrentPlayPath))
                    {
                        throw new ExSys("如果这个值为空，就说明控件加载文件失败");
                    }
                    // The comparison ignores case, so "A.MP4" and "a.mp4" count as the same media
                    // and only resume.
                    if (this.mMediaPlayer.CurrentPlayPath.ToLower() == base.Source.ToLower())
                    {
                        //不用播放，只要调用play就可以了
                        this.mMediaPlayer.Play();
                        return;
                    }
                    // Old and new sources both use VLC. Nothing is replaced, and control falls
                    // through to reuse the existing player below.
                    if (BaseMediaPlayer.IsVLCPlay(base.Source) && this.mMediaPlayer.CurrentPlayPathIsVlc)
                    {
                        //上一次的播放和这一次的播放使用的类型都是VLC插件
                    }
                    else if ((!BaseMediaPlayer.IsVLCPlay(base.Source) && this.mMediaPlayer.CurrentPlayPathIsVlc))
                    {

                        //格式不一样，要重新加载控件
                        clearCurrentMedia();

                        var newPlayer = new WindowsMediaPlayer();
                        newPlayer.MediaEndEvent += new MediaEndEventHandle(this.MediaPlayer_MediaEndEvent);
                        newPlayer.MediaFailedEvent += new MediaFailedEventHandle(this.MediaPlayer_MediaFailedEvent);
                        this.MainPanel.Children.Add(newPlayer);
                        newPlayer.Volume = this.volume;
                        newPlayer.PlayMedia(base.Source);
                        newPlayer.Play();
                        return;
                    }
                    else if (BaseMediaPlayer.IsVLCPlay(base.Source))
                    {
                        clearCurrentMedia();

                        var newPlayer = new VlcMediaPlayer();
                        newPlayer.MediaEndEvent += new MediaEndEventHandle(this.MediaPlayer_MediaEndEvent);
                        newPlayer.MediaFailedEvent += new MediaFailedEventHandle(this.MediaPlayer_MediaFailedEvent);
                        this.MainPanel.Children.Add(newPlayer);
                        newPlayer.Volume = this.volume;
                        newPlayer.PlayMedia(base.Source);
                        newPlayer.Play();
                        return;
                    }
                    // Reached when both sources use Windows Media. Delegates with the same target
                    // and method compare equal, so removing before adding keeps one subscription
                    // per handler instead of adding another on every reuse.
                    this.mMediaPlayer.MediaEndEvent -= new MediaEndEventHandle(this.MediaPlayer_MediaEndEvent);
                    this.mMediaPlayer.MediaFailedEvent -= new MediaFailedEventHandle(this.MediaPlayer_MediaFailedEvent);
                    this.mMediaPlayer.MediaEndEvent += new MediaEndEventHandle(this.MediaPlayer_MediaEndEvent);
                    this.mMediaPlayer.MediaFailedEvent += new MediaFailedEventHandle(this.MediaPlayer_MediaFailedEvent);
                    this.mMediaPlayer.Volume = this.volume;
                    this.mMediaPlayer.PlayMedia(base.Source);
                    this.mMediaPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// Returns quietly on an empty panel and throws ExSys if more than one child is present.
        /// Otherwise it empties the panel, then calls GC.Collect and GC.WaitForFullGCComplete
        /// before the caller adds a replacement.
        /// </summary>
        private void clearCurrentMedia()
        {
            if (this.MainPanel.Children.Count == 0) return;

            if (this.MainPanel.Children.Count != 1)
            {
                throw new ExSys("this.MainPanel.Children.Count != 1");
            }
            var old = (BaseMediaPlayer)this.MainPanel.Children[0];

            this.MainPanel.Children.Clear();
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Reads from the live player when one exists, else the cached field. Setting always
        /// updates the cache and also forwards to the player if present.
        /// </summary>
        public override int Volume
        {
            get
            {
                if (this.mMediaPlayer != null)
                {
                    return this.mMediaPlayer.Volume;
                }
                return this.volume;
            }
            set
            {
                this.volume = value;
                if (this.mMediaPlayer != null)
                {
                    this.mMediaPlayer.Volume = this.volume;
                }
            }
        }
        public MediaPlayerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A normal end passes false to SendOverEvent; the failure handler below passes true.
        /// </summary>
        private void MediaPlayer_MediaEndEvent(object sender)
        {
            SendOverEvent(false);
        }

        private void MediaPlayer_MediaFailedEvent(object sender)
        {
            SendOverEvent(true);
        }
        public void AddTime(float jump)
        {
            this.mMediaPlayer.AddTime(jump);
        }
        /// <summary>
        /// With no player, builds and starts one from Source. A Paused player is resumed first. Any
        /// status still not Running then reruns PlayerFile_forchangeSource, which for an unchanged
        /// path calls Play rather than reloading.
        /// </summary>
        public override void Play()
        {
            if (string.IsNullOrEmpty(this.Source))
            {
                return;
            }
            if (this.mMediaPlayer == null)
            {
                this.PlayerFile_forchangeSource();
                return;
            }
            if (this.mMediaPlayer != null && this.MediaStatus == RendaDex.Media.PlayerComponent.Controls.MediaStatus.Paused)
            {
                this.mMediaPlayer.Play();
            }
            //如果视频播放时语言切换，需要重新启动一次播放，或者执行暂停活继续可能导致视频不播放
            if (this.MediaStatus != RendaDex.Media.PlayerComponent.Controls.MediaStatus.Running)
            {
                PlayerFile_forchangeSource();
            }
        }
        /// <summary>
        /// Does nothing when the panel holds no player; Stop follows the same rule.
        /// </summary>
        public override void Pause()
        {
            if (this.mMediaPlayer != null)
            {
                this.mMediaPlayer.Pause();
            }
        }
        public override void Stop()
        {
            if (this.mMediaPlayer != null)
            {
                this.mMediaPlayer.Stop();
            }
        }
        #endregion
    }
}
