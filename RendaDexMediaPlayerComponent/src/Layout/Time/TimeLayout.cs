/*
 * Plays children one after another over the full element area, each for the number of seconds in
 * its len attribute. A DispatcherTimer drives the changes, so ticks run on the dispatcher's
 * thread. PlayNext starts the child at index and arms the timer. Each tick moves index on, and
 * when index wraps to the first child, the parent element's OnComplate decides whether this layout
 * keeps cycling. Pause and Stop discard the timer, so a later Play builds a new one and gives the
 * active child its full len again, not the time left.
 */
using RendaDex.Media.PlayerComponent.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Layout.Time
{
    [Description("time")]
    public class TimeLayout : ILayout
    {
        private Element element;
        private DispatcherTimer timer;
        private int index;
        private Element activeChild;
        private bool layouted;


        private void timer_Tick(object sender, EventArgs e)
        {
            if (timer == null)
            {
                return;
            }
            // The timer acts as one-shot: it is stopped here and armed again by PlayNext with the
            // next child's duration.
            timer.Stop();
            index++;
            index %= element.Children.Count;
            var arePlayed = false;
            // Wrapping to the first child ends a round; if the parent reports that it switched
            // content, the next child is not started.
            if (index == 0)
            {
                arePlayed = element.OnComplate();
            }

            if (!arePlayed)
            {
                PlayNext();
            }
        }

        /// <summary>
        /// 播放下一个组件
        /// </summary>
        public void PlayNext()
        {
            // With one child, index stays 0 and the child is already active, so it keeps playing
            // and only the timer is armed again.
            var child = element.Children[index];
            if (child != activeChild)
            {
                if (activeChild != null)
                {
                    // The previous child is stopped, not released.
                    activeChild.Stop();
                }
                child.Prepare();
                child.Play();
                child.PlayVideo();
                activeChild = child;
            }

            var len = 60;
            // TryParse writes 0 when it fails, so a missing, unparsable or zero len falls back to
            // 60 s; for example, len "15" gives 15000 ms.
            int.TryParse(child.ElementData["len"], out len);
            if (len == 0)
            {
                len = 60;
            }

            timer.Interval = TimeSpan.FromMilliseconds(len * 1000);
            timer.Start();
        }

        public void Do(Element element)
        {
            this.element = element;
            foreach (Element child in this.element.Children)
            {
                child.x = this.element.x;
                child.y = this.element.y;
                child.width = this.element.width;
                child.height = this.element.height;
            }

            if (!layouted)
            {
                layouted = true;
                index = 0;
                this.activeChild = null;
                return;
            }

            if (activeChild != null)
            {
                var view = activeChild.View;
                if (view != null)
                {
                    view.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Children are prepared one at a time in PlayNext instead of here.
        /// </summary>
        public void Prepare()
        {
        }

        public void Play()
        {
            if (element.Children.Count == 0)
            {
                return;
            }
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Tick += timer_Tick;
            }

            if (activeChild == null)
            {
                index = 0;
                PlayNext();
            }
            else
            {
                // After a pause, the timer restarts with the child's whole len.
                var len = 60;
                int.TryParse(activeChild.ElementData["len"], out len);
                if (len == 0)
                {
                    len = 60;
                }
                timer.Interval = TimeSpan.FromMilliseconds(len * 1000);
                timer.Start();
                activeChild.Play();
                activeChild.PlayVideo();

            }
        }

        public void Pause()
        {
            if (timer != null)
            {
                timer.Stop();
                // Setting timer to null makes timer_Tick return early if it runs afterwards, and
                // makes Play create a new timer.
                timer = null;
            }
            if (activeChild != null)
            {
                activeChild.Pause();
            }
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            // Index goes back to the first child, while activeChild stays set until Release.
            index = 0;
            if (activeChild != null)
            {
                activeChild.Stop();
            }
        }

        public void Release()
        {
            Stop();
            if (activeChild != null)
            {
                activeChild.Release();
                activeChild = null;
            }
        }
    }
}
