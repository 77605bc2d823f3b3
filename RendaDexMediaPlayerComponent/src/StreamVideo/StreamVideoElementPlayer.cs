/*
 * Plays a list of stream URLs one after another in a MediaPlayerControl, moving through them on a
 * DispatcherTimer. Play builds a status list with one entry per item and calls JobHandler.
 * JobHandler loads the item at index, sets the timer to that item's len in seconds and starts
 * playback. Each timer tick, like the control's PlayOver event, goes through media_PlayOver.
 * media_PlayOver logs the item, advances index, and either loads the next item or restarts the
 * current source. Stop, Pause and Release turn the timer off along with the media.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using RendaDex.Media.Model;
using System.Timers;
using System.Windows.Threading;
using System.ComponentModel;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Implements;
using FrameworkElement = System.Windows.FrameworkElement;

namespace RendaDex.Media.PlayerComponent.StreamVideo
{
    [Description("streamvideo")]
    public class StreamVideoElementPlayer : BaseElementView,IStatusable
    {

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so Timer_Click can drive media directly; its
        /// interval is reset for every item.
        /// </summary>
        private DispatcherTimer timer;
        private MediaPlayerControl media;
        public StreamVideoElementPlayer()
        {
            timer = new DispatcherTimer();
            media = new MediaPlayerControl();
            media.PlayOver += media_PlayOver;
            Children.Add(media);
        }
        /// <summary>
        /// Position of the next item to load. media_PlayOver wraps it to zero after the last item.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Returns 0 for any text int.Parse rejects, so a bad len only makes the logged duration
        /// zero.
        /// </summary>
        public int IntParse(string s)
        {
            try
            {
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }
        private void media_PlayOver(bool isError)
        {
            // Logs the item that just ended. The modulo keeps the lookup in range, and a len of
            // "15" is logged as 15000.
            int dataIndex = index % data.Items.Count;
            ItemData item = data.Items[dataIndex];
            CurrentPlayItem = item["id"];
            int len = IntParse(item["len"]);
            string ItemSrc = item["url"];
            PlayerLog.Statistic_WriteLog(cfg.LogSize,
                "streamvideo", element.DataProvider.ProgramID,
                ItemSrc, len * 1000);
            index++;
            index %= element.ElementData.Items.Count;
            bool completed = false;
            // Wrapping to zero means the whole list has played once, so the element is told it
            // completed at that point.
            if (index == 0)
            {
                completed = element.OnComplate();
            }
            // With one item, or once OnComplate returns true, the same source is restarted instead
            // of a new one being loaded; the timer keeps running with its old interval.
            if (!completed && element.ElementData.Items.Count > 1)
            {
                media.Stop();
                JobHandler();
            }
            else
            {
                media.Play();
            }
        }

        ElementStatus CurrentStatus;
        ElementData data = null;
        string CurrentPlayItem = null;
        public override void Play()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            // Every entry starts as WAITING; JobHandler and ResetPlayStatus change them later.
            foreach (var item in data.Items ?? new System.Collections.Generic.List<ItemData>())
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["url"],
                    Status = "WAITING"
                });
            }

            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // Completion of an empty element is queued on the dispatcher rather than raised
                // inside Play.
                Dispatcher.BeginInvoke(new Action(() => { element.EmptyComplate(); }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            this.Visibility = Visibility.Visible;
            // Removing the handler before adding it means repeated Play calls cannot attach it
            // twice, which would fire media_PlayOver twice per tick.
            timer.Tick -= Timer_Click;
            timer.Tick += new EventHandler(Timer_Click);
            timer.IsEnabled = false;
            JobHandler();
            CurrentState = PlayState.PLAYING;
        }
        private void Timer_Click(object source, EventArgs e)
        {
            media_PlayOver(false);
        }
        public void JobHandler()
        {
            // The timer is off while the next item loads, so no tick lands in the middle of the
            // switch.
            timer.IsEnabled = false;
            try
            {
                ItemData item = data.Items[index];
                // The previous item goes back to WAITING before the new one becomes PLAYING. When
                // both are the same item, as in a one-item list, it ends as PLAYING.
                foreach (var changeitem in CurrentStatus.ProgramChildNodeAttrs)
                {
                    if (changeitem.ID == CurrentPlayItem)
                    {
                        changeitem.Status = "WAITING";
                    }
                    if (changeitem.ID == item["id"])
                    {
                        changeitem.Status = "PLAYING";
                    }
                }
                CurrentPlayItem = item["id"];
                // len is in seconds, so "20" gives a 20000 ms interval. A non-numeric len throws
                // here and goes to the catch.
                int len = int.Parse(item["len"]) * 1000;
                timer.Interval = TimeSpan.FromMilliseconds(len);
                string itemPath = item["url"];
                // An item with an empty url still takes its full length on the timer, but no
                // source is loaded for it.
                if (!String.IsNullOrEmpty(itemPath))
                {
                    media.Volume = 0;
                    media.Stretch = System.Windows.Media.Stretch.Fill;
                    media.Source = itemPath;
                    media.Play();
                }
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
                // After an error the timer fires in 100 ms, and that tick moves on to the next
                // item.
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.IsEnabled = true;
            }
            // This runs after both paths, so the timer is always enabled when JobHandler returns.
            timer.IsEnabled = true;
        }

        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            base.Stop();
            media.Stop();

            // With the timer off, no later tick can reload media while the player is hidden.
            timer.IsEnabled = false;

            this.Visibility = Visibility.Collapsed;
        }
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                base.Pause();
                timer.IsEnabled = false;
                media.Pause();
            }

        }
        public override void Release()
        {
            Stop();
            base.Release();
        }
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
