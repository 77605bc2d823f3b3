/*
 * Shows queue call announcements as a rolling list of text lines and makes the first line of the
 * newest batch blink. Prepare reads the element's settings and registers this player with the data
 * provider as a "queuenew" observer. The provider hands lists of QueueModel to OnFinished, which
 * passes them to ShowQueue. ShowQueue builds the lines on the UI thread and starts a background
 * thread that toggles the highlighted line's colour every half second. StopShowQueue aborts that
 * thread before each new batch and on Release, and TxtFlash is the state both threads share.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Queue
{
    /// <summary>
    /// 排队元素信息播放
    /// </summary>
    [Description("queuenew")]
    public class QueueElementPlayer : BaseElementView, IonFinishListener<List<QueueModel>>, IStatusable
    {
        /// <summary>
        /// 展示模块
        /// </summary>
        StackPanel MainPanel;

        /// <summary>
        /// 显示最新的叫号文本，用于闪烁
        /// </summary>
        TextBlock TxtFlash;

        /// <summary>
        /// 元素单元状态数据
        /// </summary>
        ElementStatus CurrentStatus;

        /// <summary>
        /// 元素单元数据
        /// </summary>
        private ElementData data;

        /// <summary>
        /// 数据提供
        /// </summary>
        private IDataProvider mDataProvider;

        /// <summary>
        /// 字体颜色
        /// </summary>
        private Color ForeColor;

        /// <summary>
        /// 闪烁字体颜色
        /// </summary>
        private Color FlashColor;

        /// <summary>
        /// 字体大小
        /// </summary>
        private int ForeSize;

        /// <summary>
        /// 字体行数
        /// </summary>
        private int ShowCount;

        /// <summary>
        /// 是否最前面显示
        /// </summary>
        private bool TopMost;

        /// <summary>
        /// 闪烁线程
        /// </summary>
        private Thread thFlash;

        /// <summary>
        /// The panel is created once here and added to Children; Prepare styles it and ShowQueue
        /// fills it.
        /// </summary>
        public QueueElementPlayer()
        {
            MainPanel = new StackPanel();
            Children.Add(MainPanel);
        }

        public override void Prepare()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            // The status mirrors the element id and type and lists every item as WAITING;
            // GetStatus returns this object and Stop resets it.
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (ItemData item in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(
                    new ElementItemStatus()
                    {
                        ID = item["id"],
                        Src = item["src"],
                        Status = "WAITING"
                    });
            }

            mDataProvider = element.DataProvider;

            //字体颜色
            int foreRgb = 0xff0000; //红色字体
            // Colours are stored as decimal integers holding 0xRRGGBB, and an unparsable value
            // falls back to red; for example 65280 (0x00FF00) splits below into R=0, G=255, B=0.
            if (!int.TryParse(data["forecolor"], out foreRgb)) foreRgb = 0xff0000;
            ForeColor = Color.FromRgb((byte)(foreRgb >> 16), (byte)((foreRgb & 0xff00) >> 8), (byte)(foreRgb));

            bool isTransparent = false; //是否透明
            // Only true or false parse here; anything else leaves isTransparent false, so the
            // background is painted unless transparency is explicitly on.
            bool.TryParse(data["transparent"], out isTransparent);
            if (!isTransparent)
            {
                //背景颜色
                int backRgb = 0xff0000; //红色背景
                if (!int.TryParse(data["backcolor"], out backRgb)) backRgb = 0xff0000;
                Color backColor = Color.FromRgb((byte)(backRgb >> 16), (byte)((backRgb & 0xff00) >> 8), (byte)(backRgb));
                MainPanel.Background = new SolidColorBrush(backColor);
            }

            //闪烁字体颜色取值
            int flashRgb = 0xff0000; //红色字体
            if (!int.TryParse(data["flashcolor"], out flashRgb)) flashRgb = 0xff0000;
            FlashColor = Color.FromRgb((byte)(flashRgb >> 16), (byte)((flashRgb & 0xff00) >> 8), (byte)(flashRgb));
            // A failed parse leaves these at 0; with ShowCount 0, ShowQueue removes any existing
            // line before each add, so only the latest line stays.
            int.TryParse(data["fontsize"], out ForeSize);
            int.TryParse(data["showcount"], out ShowCount);
            bool.TryParse(data["topmost"], out TopMost);

            //注册队列接口
            mDataProvider.AttachObserver("queuenew", "addlistener", this);

            base.Prepare();
        }

        public override void Play()
        {
            Visibility = Visibility.Visible;
            base.Play();
        }

        /// <summary>
        /// Pause and Stop only forward to the base class from a matching state, so repeated calls
        /// do nothing.
        /// </summary>
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                base.Pause();
            }
        }

        public override void Stop()
        {
            // The status is reset on every Stop call, even when the state check below skips
            // hiding.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                base.Stop();
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The flash thread is aborted first so it stops posting colour changes to a view that is
        /// being released.
        /// </summary>
        public override void Release()
        {
            StopShowQueue();
            Stop();
            base.Release();
        }

        /// <summary>
        /// 播放队列模型
        /// </summary>
        /// <param name="models">队列模型集</param>
        private void ShowQueue(List<QueueModel> models)
        {
            // A null or empty batch changes nothing, so the current lines and the flashing stay as
            // they are.
            if (models == null || models.Count == 0)
            {
                return;
            }

            // Panel changes are marshalled to the dispatcher, because WPF elements may only be
            // changed from their owning thread.
            this.Dispatcher.BeginInvoke(new Action<List<QueueModel>>(
                 p =>
                 {
                     try
                     {
                         // Aborting the old thread and creating a new one below restarts the
                         // toggle counter at 0, so the new line turns FlashColor on the first
                         // tick.
                         StopShowQueue();//终止闪烁
                         int i = 0;
                         foreach (QueueModel item in models)
                         {
                             // Drops the oldest line once the panel is full; with ShowCount 3,
                             // three lines shown and a batch of two, the first two lines go and
                             // the panel again holds three.
                             if (MainPanel.Children.Count > 0 && MainPanel.Children.Count >= ShowCount)
                             {
                                 MainPanel.Children.RemoveAt(0);
                             }

                             TextBlock txt = new TextBlock();
                             txt.Text = string.Format("请{0}号到{1}号窗口", item.Number, item.Window);
                             txt.FontSize = ForeSize;
                             txt.Foreground = new SolidColorBrush(ForeColor);
                             MainPanel.Children.Add(txt);

                             // The first model in the batch becomes the blinking line, and the
                             // previous one gets its normal colour back so only one line blinks at
                             // a time.
                             if (i == 0)
                             {
                                 if (TxtFlash != null)
                                 {
                                     //还原字体颜色
                                     TxtFlash.Foreground = new SolidColorBrush(ForeColor);
                                 }

                                 TxtFlash = txt;
                             }

                             i++;
                         }

                         if (thFlash == null)
                         {
                             thFlash = new Thread(RunShowQueue);
                             thFlash.Start();
                         }
                     }
                     catch (Exception ex)
                     {
                         NTrace.LogAppError("Player", ex);
                     }
                 }), models);
        }

        /// <summary>
        /// 终止闪烁
        /// </summary>
        private void StopShowQueue()
        {
            if (thFlash != null)
            {
                try
                {
                    thFlash.Abort();
                    thFlash = null;
                }
                catch (ThreadAbortException)
                { }
            }
        }

        private void RunShowQueue()
        {
            int i = 0;

            while (true)
            {
                // Each pass posts one toggle every 500 ms; the posted lambda captures i and flips
                // it between 0 and 1 on the UI thread, alternating FlashColor and ForeColor. The
                // loop ends only when StopShowQueue aborts the thread.
                Thread.Sleep(500);
                if (TxtFlash != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (i == 0)
                        {
                            TxtFlash.Foreground = new SolidColorBrush(FlashColor);
                        }
                        else
                        {
                            TxtFlash.Foreground = new SolidColorBrush(ForeColor);
                        }
                        i = (i + 1) % 2;
                    }));
                }
            }
        }

        public void OnError()
        {
        }

        /// <summary>
        /// This is the provider's callback entry point and only forwards the list to ShowQueue.
        /// </summary>
        public void OnFinished(List<QueueModel> e)
        {
            ShowQueue(e);
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
