/*
 * Base world-clock control. OnLoaded starts a one-second dispatcher timer whose ticks call the
 * virtual ShowClock unless IsPause is set. Stop halts and drops the timer, and only another
 * OnLoaded call starts it again. Subclasses override ShowClock to draw.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Clock
{
    public class ClockItem : UserControl
    {
        private DispatcherTimer timer;

        public string ENCity { get; set; }

        public string CHCity { get; set; }

        public float GMT { get; set; }

        public bool IsPause { get; set; }

        protected void OnLoaded()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
        }

        protected void Timer_Tick(object sender, EventArgs e)
        {
            if (!IsPause)
            {
                ShowClock();
            }
        }

        protected virtual void ShowClock()
        {
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }
    }
}
