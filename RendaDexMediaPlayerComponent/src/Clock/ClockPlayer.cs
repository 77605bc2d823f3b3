/*
 * World-clock player element. Prepare builds one ClockItem from the element's style and zone data,
 * sizes it to the element and records a status snapshot. Play unpauses the clock and starts a
 * five-second timer that keeps calling element.OnComplate until that returns true. Stop, Pause and
 * Release pause the clock and disable the timer; Release also stops the clock item and removes it.
 * GetStatus returns the snapshot, which Stop resets through ResetPlayStatus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RendaDex.Media.Constant;
using System.ComponentModel;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Model.ProgramData;
using System.Windows.Threading;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.PlayerComponent.Clock
{
    [Description("worldclock")]
    public class ClockPlayer : BaseElementView, IStatusable
    {
        ClockItem clockItem;

        ElementStatus CurrentStatus;

        ElementData data;

        const float SCALE_RADIO = 2.5f;

        DispatcherTimer complateTimer;

        public ClockPlayer()
        {
            // Created here but started only by Play, and disabled by Stop, Pause and Release.
            complateTimer = new DispatcherTimer();
            complateTimer.Tick += new EventHandler(complateTimer_Tick);
            complateTimer.Interval = TimeSpan.FromSeconds(5);
        }

        void complateTimer_Tick(object sender, EventArgs e)
        {
            // Completion is retried every 5 s until the element accepts it, and then the timer
            // stops itself.
            if (element.OnComplate())
            {
                complateTimer.Stop();
            }
        }

        public override void Prepare()
        {
            // The null check makes the clock be built once until Release drops it; later Prepare
            // calls go straight to base.Prepare.
            if (clockItem == null)
            {
                data = element.ElementData;
                if (data != null)
                {
                    string style = data["style"];
                    string gmt = element.ElementData["zone"];
                    clockItem = ClockItemFactory.CreateClockItem(style, gmt,element.width,element.height);
                    ScaleClock();
                    clockItem.Width = element.width;
                    clockItem.Height = element.height;

                    this.Children.Add(clockItem);
                }

                // A high z-index places this view above sibling panels that have lower values.
                Panel.SetZIndex(this, ElementZIndex.TopMask);
                CurrentStatus = new ElementStatus();
                CurrentStatus.ID = data["id"];
                CurrentStatus.Typename = data["type"];
                // One child status is added per data item, each marked PLAYING.
                foreach (var item in data.Items)
                {
                    CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                    {
                        ID = item["id"],
                        Src = item["src"],
                        Status = "PLAYING"
                    });
                }
            }
            base.Prepare();
        }

        public override void Play()
        {
            // Returns early when already playing, so the completion timer is not restarted.
            if (CurrentState == PlayState.PLAYING)
                return;
            complateTimer.Start();
            clockItem.IsPause = false;
            this.Visibility = Visibility.Visible;
            base.Play();
        }

        private void ScaleClock()
        {
        }

        public override void Stop()
        {
            // The status is reset before base.Stop. Both the clock item and this view are hidden
            // until Play shows the view again and the clock item's next tick shows itself.
            ResetPlayStatus(ref CurrentStatus);

            base.Stop();
            complateTimer.IsEnabled = false;
            if (clockItem != null)
            {
                clockItem.IsPause = true;
                clockItem.Visibility = System.Windows.Visibility.Hidden;
            }

            this.Visibility = Visibility.Hidden;
        }

        public override void Pause()
        {
            base.Pause();
            complateTimer.IsEnabled = false;
            clockItem.IsPause = true;
        }

        public override void Release()
        {
            // Any failure is swallowed, and the steps after it, base.Release included, do not run.
            try
            {
                clockItem.Stop();
                this.Children.Remove(clockItem);
                clockItem = null;
                complateTimer.IsEnabled = false;
                base.Release();
            }
            catch
            { }

        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
