/*
 * Plays the Flash movie at Url in a hosted ActiveX control for Length seconds, and a dispatcher
 * timer, not the movie itself, decides when playback is over. Play makes the control visible,
 * loads and starts the movie and arms the timer; each tick raises PlayOverEvent(false). Pause and
 * Stop disable the timer, and Stop also collapses the control.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Controls
{
    public partial class FlashPlayerControl2 : UserControl, System.Windows.Markup.IComponentConnector
    {
        public string Url
        {
            get;
            set;
        }

        public int Length
        {
            get;
            set;
        }

        public event PlayOverEventHandler PlayOverEvent;
        private DispatcherTimer timer;

        public FlashPlayerControl2()
        {
            InitializeComponent();
            // Sets a black background behind the movie.
            this.flashShow.BackgroundColor = 0x000000;
            this.timer = new DispatcherTimer();
            this.timer.Tick += PlayOver;
        }
        public void Play()
        {
            // Disabling the timer first keeps a tick from an earlier Play from firing while the
            // new movie is set up.
            this.timer.IsEnabled = false;
            Visibility = Visibility.Visible;
            //如果播放时间为0秒，直接返回播放完成。
            if (Length == 0)
            {
                this.SendOverEvent();
                return;
            }
            this.flashShow.Movie = Url;
            this.flashShow.ScaleMode = 2;

            this.flashShow.Play();
            // Length 15, for example, gives a tick 15 seconds after Play.
            this.timer.Interval = TimeSpan.FromSeconds(Length);
            this.timer.IsEnabled = true;
        }

        public void Pause()
        {
            this.timer.IsEnabled = false;
            this.flashShow.StopPlay();
        }

        public void Stop()
        {
            this.timer.IsEnabled = false;
            this.flashShow.Stop();
            this.Visibility = Visibility.Collapsed;
        }

        public void Release()
        {
            this.Stop();
        }

        public bool IsPlaying
        {
            get
            {
                return this.flashShow.Playing;
            }
        }

        private void PlayOver(object sender, EventArgs e)
        {
            SendOverEvent();
        }

        private void SendOverEvent()
        {
            if (this.PlayOverEvent != null)
            {
                this.PlayOverEvent(false);
            }
        }
    }
}
