/*
 * Shows a rotating weather panel, one configured city at a time, each for about five seconds.
 * Prepare reads the element's items and builds a WAITING status per item, and Play starts or
 * resumes a background thread. That thread repeatedly calls decodeBitmap, which fetches the city's
 * data, picks a layout from the element's style, and renders it on the UI thread into the Image
 * child. The index field is shared between the thread and Stop, which aborts the thread and resets
 * index to 0; Pause and Play suspend and resume the same thread.
 */
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Weather.Components;
using RendaDex.Media.PlayerComponent.Weather.Layout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Weather
{
    [Description("weather")]
    public class WeatherPlayer : BaseElementView, IStatusable
    {
        private IDataProvider dp;
        /// <summary>
        /// Per-item status list returned by GetStatus; decodeBitmap sets the item being rendered to
        /// PLAYING and all others to WAITING.
        /// </summary>
        private ElementStatus CurrentStatus;
        private ElementData data;

        private Thread DecodeThread = null;

        /// <summary>
        /// Position in data.Items of the next city to render, kept between 0 and Count - 1 by the
        /// modulo in DecodeThreadRun.
        /// </summary>
        private int index; //初始化

        private System.Windows.Controls.Image image;

        private string CurrentPlayItem;

        public WeatherPlayer()
        {
            image = new System.Windows.Controls.Image();
            // Fill stretches the rendered bitmap to the control's size; the layouts already centre
            // their content within the element's width and height.
            image.Stretch = Stretch.Fill;
            this.Children.Add(image);
        }

        public override void Prepare()
        {
            dp = element.DataProvider;
            data = element.ElementData;

            // Data is requested for each item's cityId; decodeBitmap requests it again on every
            // cycle.
            for (int i = 0; i < data.Items.Count;i++)
            {
                ItemData Current = data.Items[i];
                var data_weather = dp.GetData("weather", Current["cityId"]);
                var data_current_weather = dp.GetData("current_weather", Current["cityId"]);
            }

            Panel.SetZIndex(this, ElementZIndex.TopMask);
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (var it in data.Items)
            {
                // Each item starts as WAITING, keyed by its id, with its displayName stored as
                // Src.
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus() { ID = it["id"], Src = it["displayName"], Status = StatusValue.WAITING });
            }
            // Leaving the NONE state lets a pending Play call end its retry loop.
            CurrentState = PlayState.PREPARED;
        }

        private void DecodeThreadRun()
        {
            // completed is set only by element.OnComplate at the end of a full round.
            bool completed = false;
            while (!completed)
            {
                // Failures within one cycle are caught so the loop moves on to the next city. A
                // ThreadAbortException from Stop is re-raised by the runtime after its catch
                // block, so it still ends the thread once finally has run.
                try
                {
                    decodeBitmap();
                    // Each city stays on screen for 5000 ms, the same figure written to the
                    // statistics log below.
                    Thread.Sleep(5000);
                }
                catch (ThreadAbortException) { }
                catch (InvalidOperationException) { }
                catch (Exception e)
                {
                    LogManger.log.Error(e);
                }
                finally
                {
                    system_clear.FlushMemory();
                }
                //切一个播放单元
                index++;
                // Example with 3 items: after rendering index 2, index becomes 0, so a round is
                // complete. OnComplate then runs on the UI thread, and its return value decides
                // whether the loop stops.
                index %= data.Items.Count;
                //完成本次轮循
                if (index == 0) this.Dispatcher.Invoke(new Action(() => completed = element.OnComplate()));
                // shownIndex is the item just rendered, one position before the new index: (0 + 3
                // - 1) % 3 = 2 in the example. This way the log names the city that was actually
                // displayed.
                int shownIndex = (index + data.Items.Count - 1) % data.Items.Count;
                var Current = data.Items[shownIndex];
                string Url = Current["displayName"];

                PlayerLog.Statistic_WriteLog(cfg.LogSize, "weather", element.DataProvider.ProgramID, Url, 5000);
            }
        }

        public int IntParse(string s)
        {
            try
            {
                // Returns 0 for any text int.Parse rejects, including null.
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }

        public override void Play()
        {
            if (null == data || null == data.Items || 0 == data.Items.Count)
            {
                Dispatcher.BeginInvoke(new Action(() => element.EmptyComplate()));
                return;
            }

            // A second Play while already playing does nothing.
            if (CurrentState == PlayState.PLAYING) return;
            else if (CurrentState != PlayState.NONE)
            {
                if (CurrentState == PlayState.PAUSED)
                {
                    try
                    {
                        // The suspended thread continues from where Pause stopped it; a failing
                        // Resume is ignored.
                        DecodeThread.Resume();
                    }
                    catch { }
                }
                else if (null == DecodeThread || !(DecodeThread.IsAlive))
                {
                    // A new background thread is created when none exists or the previous one has
                    // ended, for example after Stop cleared it. As a background thread it does not
                    // keep the process alive.
                    DecodeThread = new Thread(new ThreadStart(DecodeThreadRun));
                    DecodeThread.IsBackground = true;
                    DecodeThread.Start();
                }
                CurrentState = PlayState.PLAYING;
                Visibility = Visibility.Visible;
            }
            else
            {
                // State NONE means Prepare has not run yet, so Play waits 100 ms and calls itself
                // again until the state changes.
                Thread.Sleep(100);
                Play();
            }

        }

        private void decodeBitmap()
        {
            // Runs on the decode thread; only the final image update is passed to the UI thread.
            ItemData Current = data.Items[index];
            CurrentPlayItem = Current["id"];
            foreach (ElementItemStatus ast in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (ast.ID == CurrentPlayItem) ast.Status = StatusValue.PLAYING;
                else ast.Status = StatusValue.WAITING;
            }
            var data_weather = dp.GetData("weather", Current["cityId"]);
            var data_current_weather = dp.GetData("current_weather", Current["cityId"]);
            // Rendering goes ahead when either source has data. A missing source reaches the model
            // as null, and the model replaces it with blank values.
            if (data_weather != null || data_current_weather != null)
            {
                List<WeatherModel> weathers = (List<WeatherModel>)data_weather;
                CurrentWeatherModel current_weather = (CurrentWeatherModel)data_current_weather;
                WeatherComponentsModel model = new WeatherComponentsModel(current_weather, weathers);

                string sytle = element.ElementData["style"];
                FragmentFactory.IFragemntlayout<WeatherComponentsModel> fragemntlayout = null;
                // A missing style, "styleC" and any unrecognised value all use StyleD; only
                // "styleB" and "styleA" select the other two layouts.
                if (null == sytle || sytle.Equals("styleC"))
                {
                    fragemntlayout = new StyleD();
                }else if (sytle.Equals("styleB"))
                {
                    fragemntlayout = new StyleB();
                }else if (sytle.Equals("styleA"))
                {
                    fragemntlayout = new StyleA();
                }else
                {
                    fragemntlayout = new StyleD();
                }

                // Invoke blocks the decode thread until the image is set, because the Image
                // control belongs to the UI thread.
                this.Dispatcher.Invoke(new Action(() => {
                    try
                    {
                        using (Bitmap bitmap = FragmentFactory.createFragment(this.element.width, this.element.height, model, fragemntlayout))
                        {
                            MemoryStream MS = new MemoryStream();
                            // The bitmap is saved as PNG into memory so that ImageSourceConverter
                            // can turn the GDI+ bitmap into a WPF ImageSource. Any render error is
                            // swallowed, and the previous image stays on screen.
                            bitmap.Save(MS, ImageFormat.Png);
                            ImageSourceConverter CONVERTER = new ImageSourceConverter();
                            ImageSource image = (ImageSource)CONVERTER.ConvertFrom(MS);
                            this.image.Source = image;
                        }
                    }
                    catch { }
                }));
            }
        }

        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                if (null != DecodeThread)
                {
                    // Suspend freezes the thread wherever it is, including during its sleep; Play
                    // resumes it.
                    try { DecodeThread.Suspend(); }
                    catch { }
                }
                CurrentState = PlayState.PAUSED;
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (null != DecodeThread)
                {
                    try
                    {
                        // The thread is resumed before the abort so the abort can take effect on a
                        // running thread.
                        if ((DecodeThread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0) DecodeThread.Resume();
                        DecodeThread.Abort();
                    }
                    catch (ThreadAbortException) { }
                    DecodeThread = null;
                }
                // The next Play starts again from the first city.
                index = 0;
                Visibility = Visibility.Collapsed;
                CurrentState = PlayState.STOPED;
            }
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
