/*
 * Shows one image at a time, chosen from the time of day, so players whose clocks agree show the
 * same image of a looping schedule. The items form a ring of ImageItem slots, each starting where
 * the previous one ends. A background thread wakes on each whole second, takes the milliseconds
 * since midnight modulo the ring's total length, finds the slot that covers that time and loads
 * its image on the UI thread. A DispatcherTimer whose interval is the total length reports each
 * cycle to the element. Play starts or resumes the thread according to the play state, Pause
 * suspends it and Stop aborts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using System.ComponentModel;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
namespace RendaDex.Media.PlayerComponent.Picture
{
    /// <summary>
    /// 按时间同步播放的图片元素
    /// </summary>
    [Description("syncpicture")]
    public class SyncPicture : BaseElementView, Core.IStatusable
    {
        /// <summary>
        /// 当前画面的状态
        /// </summary>
        private ElementStatus CurrentStatus;
        /// <summary>
        /// One slot of the schedule: startTime is its offset in ms within the cycle, length is its
        /// duration (5 s unless the item gives len), and next and previous link it into the ring.
        /// </summary>
        class ImageItem
        {
            public int index;
            public string url;
            public string animation;
            public ImageItem next;
            public ImageItem previous;
            public BitmapImage bitmap;
            public int startTime;
            public int length = 5 * 1000;
        }
        /// <summary>
        /// Sum of all slot lengths in ms, which is the period of the cycle.
        /// </summary>
        private int totalTime;
        List<ImageItem> imageItemList = new List<ImageItem>();
        /// <summary>
        /// The ring's first slot; the search in Run starts here on every pass.
        /// </summary>
        ImageItem currentImageItem;
        DispatcherTimer timer;
        Image image;
        /// <summary>
        /// Runs Run; it is null until the first Play and again after Stop.
        /// </summary>
        Thread runThread = null;
        bool stopRequested = false;
        bool isPause = false;

        public string otherPath = string.Empty;

        public SyncPicture()
        {
            image = new Image();
            image.Stretch = System.Windows.Media.Stretch.Fill;
            this.Children.Add(image);

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);

        }


        /// <summary>
        /// 定时器到时触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Tick(object sender, EventArgs e)
        {
            // Fires once per cycle length after BuildImageItemCircle. If the element reports
            // completion the timer stops; otherwise it fires again every cycle.
            var complateFlag = element.OnComplate();
            //如果是内容播放完毕直接停止定时器
            if (complateFlag)
            {
                timer.Stop();
            }
        }
        int DateTimeToHM(DateTime date)
        {
            // Milliseconds since midnight, at most 86,399,999, so the value fits an int:
            // 01:00:00.500 gives 3,600,500.
            return date.Hour * 60 * 60 * 1000 + date.Minute * 60 * 1000
                + date.Second * 1000 + date.Millisecond;
        }

        //线程上运行的方法
        void Run()
        {
            // The ring and the timer are built on this thread, at the start of each new thread.
            BuildImageItemCircle(element);

            while (!stopRequested)
            {
                // Without a schedule the loop only polls once a second.
                int sleepTime = 1000;
                if (currentImageItem != null && totalTime > 0 && !isPause)
                {
                    DateTime now = DateTime.Now;
                    // With a 5,000 ms cycle (items of 2 s and 3 s) at 3,600,500 ms since midnight,
                    // time is 500, which falls in the first slot.
                    int time = DateTimeToHM(now) % totalTime;
                    // Sleeps until the next whole second: with a millisecond part of 250 the sleep
                    // is 750 ms, so the checks fall on second boundaries.
                    sleepTime = sleepTime - DateTimeToHM(now) % sleepTime;
                    var imageItem = currentImageItem;
                    // Walks the ring once from the first slot. If no slot covers the time, the
                    // walk ends back at the first slot, which is then shown.
                    do
                    {
                        if (time >= imageItem.startTime
                            &&
                           time < imageItem.startTime + imageItem.length)
                        {
                            break;
                        }
                        imageItem = imageItem.next;
                    } while (imageItem != currentImageItem);

                    string src = imageItem.url;
                    if (!string.IsNullOrEmpty(src))
                    {
                        // Statuses are matched by src, so every item that shares a src is marked
                        // PLAYING.
                        foreach (var itemStatus in CurrentStatus.ProgramChildNodeAttrs)
                        {
                            if (itemStatus.Src == src)
                            {
                                itemStatus.Status = "PLAYING";
                            }
                            else
                            {
                                itemStatus.Status = "WAITING";
                            }
                        }

                        string srcPath = src;
                        src = src.Replace("/", "\\");
                        src = element.DataProvider.FilePrefix + src;
                        if (File.Exists(src))
                        {
                            // Invoke blocks this thread until the UI thread has set the image. A
                            // failed load leaves the previous image in place.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    image.Source = BitmapPool.GetBitmapNew(src);
                                }
                                catch { }
                            }));
                            // The image is set and a log line written on every pass, about once a
                            // second, not only when the slot changes.
                            PlayerLog.Statistic_WriteLog(cfg.LogSize, "syncpicture", element.DataProvider.ProgramID, srcPath);

                        }
                    }
                }
                Thread.Sleep(sleepTime);
            }
        }

        public override void Play()
        {
            ElementData data = element.ElementData;

            this.CurrentStatus = new ElementStatus();
            // Statuses are rebuilt on each Play, before the empty check, so GetStatus reflects the
            // data even when nothing is played.
            this.CurrentStatus.ID = data?["id"];
            this.CurrentStatus.Typename = data?["type"];
            foreach (var item in data?.Items ?? new List<ItemData>())
            {
                this.CurrentStatus.ProgramChildNodeAttrs.Add(
                    new ElementItemStatus { ID = item["id"], Src = item["src"], Status = "WAITING" });
            }

            //根据当前数据项创建元素
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // An empty element completes later through the dispatcher, after Play returns.
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    element.EmptyComplate();
                });
                return;
            }
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == Implements.PlayState.PAUSED)
            {
                // A paused thread is resumed and the stop flag that Pause set is cleared; the
                // cycle timer is restarted.
                if (runThread != null)
                {
                    runThread.Resume();
                    stopRequested = false;
                }
                timer.Start();
            }
            else
            {
                Visibility = Visibility.Visible;
                // Any other state starts a fresh thread. It is a background thread, so it does not
                // keep the process alive.
                runThread = new Thread(Run);
                runThread.IsBackground = true;
                runThread.Start();
            }
            base.Play();
        }

        public override void Pause()
        {
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                // Only a playing element pauses: the flag and Suspend halt the loop, and the cycle
                // timer stops too.
                stopRequested = true;
                if (runThread != null)
                {
                    runThread.Suspend();
                }
                timer.Stop();
                base.Pause();
            }

        }
        public override void Stop()
        {
            // Statuses are reset in any state; the rest runs only while playing or paused.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == Implements.PlayState.PLAYING
                || CurrentState == Implements.PlayState.PAUSED)
            {
                this.Visibility = Visibility.Collapsed;
                stopRequested = true;
                if (runThread != null)
                {
                    // In .NET Framework a suspended thread cannot be aborted, so a paused thread
                    // is resumed first.
                    if (CurrentState == Implements.PlayState.PAUSED)
                    {
                        runThread.Resume();
                    }
                    runThread.Abort();
                    // Clearing the thread and the flag lets the next Play start a new thread.
                    runThread = null;
                    stopRequested = false;
                }
                timer.IsEnabled = false;
                base.Stop();

            }
        }

        public override void Release()
        {
            this.Stop(); base.Release();
        }
        public override bool TopMost()
        {
            // This element is never raised above its siblings.
            return false;
        }
        /// <summary>
        /// 创建时间节点片段
        /// </summary>
        /// <param name="element"></param>
        void BuildImageItemCircle(Element element)
        {
            // The ring is rebuilt from the element data each time a thread starts. A dummy head
            // slot links to the first item and is left out of the ring at the end.
            totalTime = 0;
            ImageItem currentInner = new ImageItem();

            ImageItem fitstInner = currentInner;
            List<ItemData> items = element.ElementData.Items;
            for (int i = 0; i < items.Count; i++)
            {
                ItemData item = items[i];
                ImageItem imageItem = new ImageItem();
                imageItemList.Add(imageItem);
                imageItem.index = i;
                imageItem.url = item["src"];
                imageItem.animation = item["animation"];
                // Each start is the sum of the lengths before it: lengths of 2 s and 3 s give
                // starts of 0 and 2000 and a total of 5000.
                imageItem.startTime = totalTime;
                currentInner.next = imageItem;
                imageItem.previous = currentInner;
                currentInner = imageItem;

                // The last item links back to the first real item, which closes the ring without
                // the dummy head.
                if (i == items.Count - 1)
                {
                    imageItem.next = fitstInner.next;
                    fitstInner.next.previous = imageItem;
                }
                string len = item["len"];
                if (len != null && !string.IsNullOrEmpty(len))
                {
                    // len is in seconds and may be fractional, so 2.5 gives 2500 ms. A non-numeric
                    // value throws from Double.Parse.
                    imageItem.length = (int)(Double.Parse(len) * 1000);
                }
                totalTime += imageItem.length;

            }
            // The completion timer fires once per full cycle, counted from now rather than from
            // the clock's cycle boundary.
            timer.Interval = TimeSpan.FromMilliseconds(totalTime);
            timer.Start();
            currentImageItem = fitstInner.next;

        }



        public ElementStatus GetStatus()
        {
            return this.CurrentStatus;
        }
    }
}
