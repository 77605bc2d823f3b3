/*
 * Shows a paged table of checked bookings fetched over HTTP, and refreshes it on a background
 * loop. Prepare reads the element data, builds the status record and starts the polling thread.
 * ThreadRun calls LoadMeetingDatas over and over and hands each result to the UI thread, where
 * ShowTable replaces the child with a new MeetingTableElement. Pause, Play and Stop stop or
 * restart that thread and set the table's IsPause flag. The polling flag, the thread field and the
 * current table are the state these methods share.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Meeting;
using RendaDex.Media.PlayerComponent.Meeting.Elements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace RendaDex.Media.PlayerComponent.Component.Meeting
{
    [Description("meetingallbooking")]
    public class MeetingAllBooking : BaseElementView, IStatusable
    {
        /// <summary>
        /// Built anew by ShowTable on every refresh; Pause, Play and Stop only act on the current
        /// instance, and Stop sets it to null.
        /// </summary>
        private MeetingTableElement table;

        /// <summary>
        /// Built in Prepare from the id and type keys and handed out as is by GetStatus; Stop
        /// resets it through ResetPlayStatus.
        /// </summary>
        private ElementStatus CurrentStatus;

        ElementData data;

        /// <summary>
        /// Loop condition of ThreadRun, checked once per iteration on the worker thread; it is set
        /// true before each worker start and false in Pause.
        /// </summary>
        bool polling = false;

        Thread thread;

        /// <summary>
        /// {0} receives the configured base url, which LoadMeetingDatas first makes end in a slash,
        /// so the page name is never joined onto the last path segment.
        /// </summary>
        private const string urlPart = "{0}sw.aspx?responderId=booking&action=getallcheckedbooking";

        /// <summary>
        /// Set to the element id each time ShowTable runs.
        /// </summary>
        private string CurrentPlayItem;
        /// <summary>
        /// Any earlier worker is aborted before a new one starts. The first fetch therefore begins
        /// here, before Play is called.
        /// </summary>
        public override void Prepare()
        {

            data = element.ElementData;

            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
            polling = true;
            thread = new System.Threading.Thread(ThreadRun);
            thread.IsBackground = true;
            thread.Start();
            base.Prepare();

        }

        public override void Play()
        {
            // Without element data there is nothing to fetch: the element is told on the UI
            // dispatcher to complete as empty, and base Play is skipped.
            if (data == null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // From STOPED no worker is started here, so content comes only from the thread Prepare
            // launched; from PAUSED the table resumes and a new worker replaces the old one.
            if (CurrentState != PlayState.STOPED)
            {
                if (CurrentState == PlayState.PAUSED && table != null)
                {
                    table.IsPause = false;
                }
                polling = true;
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                thread = new System.Threading.Thread(ThreadRun);
                thread.IsBackground = true;
                thread.Start();
                this.Visibility = System.Windows.Visibility.Visible;
            }
            base.Play();
        }

        /// <summary>
        /// Each iteration fetches, queues ShowTable on the dispatcher with that iteration's own
        /// list, then sleeps. The fetch never touches visual children; only ShowTable does, on the
        /// UI thread.
        /// </summary>
        private void ThreadRun()
        {
            while (polling)
            {
                try
                {
                    List<Booking> bookingList = LoadMeetingDatas();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowTable(bookingList);

                    }));
                }

                catch (ThreadAbortException)
                {

                }
                catch (InvalidOperationException)
                {

                }
                catch (System.Exception ex)
                {
                    LogManger.log.Error(ex);
                }
                finally
                {
                    // Runs after every fetch attempt, whether it succeeded, threw or was aborted.
                    RendaDex.Media.Constant.system_clear.FlushMemory();
                }

                // refreshInterval is in seconds. A missing or non-numeric value falls back to 15 *
                // 60 = 900 seconds, one refresh every 15 minutes.
                int refreshInterval;
                if (!int.TryParse(data["refreshInterval"], out refreshInterval))
                {
                    refreshInterval = 15 * 60;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshInterval));
            }

        }

        /// <summary>
        /// 加载会议信息
        /// </summary>
        /// <returns></returns>
        private List<Booking> LoadMeetingDatas()
        {
            // Always returns a list, possibly empty: any failure is logged, and the items parsed
            // before it are still returned.
            List<Booking> list = new List<Booking>();
            try
            {
                string url = data["url"];
                // Example: a base of ".../app" becomes ".../app/", and ".../app/" is left as is
                // before it is put into urlPart.
                if (!url.Trim().EndsWith("/"))
                {
                    url+="/";
                }
                url = string.Format(urlPart, url);
                string json = new HttpClient().Get(url, 300000);
                ResponseModel response = new ResponseModel();
                if (!string.IsNullOrEmpty(json))
                {
                    JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                    // Bookings are read from the top-level "second" property, expected to hold an
                    // array; if that property is absent the result is an empty list.
                    JToken content = jsonObject["second"];
                    if (content != null)
                    {
                        var items = content as JArray;
                        for(int i=0;i<items.Count;i++)
                        {
                            var itemJson = items[i].ToString();
                            if (!string.IsNullOrEmpty(itemJson))
                            {
                                // Rewrites each backslash-escaped /Date(ms)/ token into local-time
                                // "yyyy-MM-dd HH:mm:ss" text before Booking is deserialized. The
                                // start value has unspecified kind, so ToLocalTime treats it as
                                // UTC; 0 ms becomes 1970-01-01 00:00:00 shifted by the local
                                // offset.
                                itemJson = Regex.Replace(itemJson, @"\\/Date\((\d+)\)\\/", match =>
                                {
                                    DateTime dt = new DateTime(1970, 1, 1);
                                    dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                                    dt = dt.ToLocalTime();
                                    return dt.ToString("yyyy-MM-dd HH:mm:ss");
                                });
                                Booking model = JsonConvert.DeserializeObject<Booking>(itemJson);
                                if (model!= null)
                                {
                                    list.Add(model);
                                }
                            }
                        }
                        
                    }
                }

            }
            catch (ThreadAbortException ex)
            {

            }
            catch (System.Exception ex)
            {
                LogManger.log.Error(ex);
            }
            return list;
        }


        /// <summary>
        /// A fresh table is built on every refresh, so the paging inside MeetingTableElement starts
        /// over each time data arrives. pageInterval falls back to 15 when missing or non-numeric.
        /// </summary>
        private void ShowTable(List<Booking> list)
        {
            CurrentPlayItem = data["id"];
            int interval = 15;
            if (!int.TryParse(data["pageInterval"], out interval)) interval = 15;
            Size size = new Size(element.width, element.height);
            table = new MeetingTableElement(list, data["content"], interval, size, null);
            // Clearing first keeps exactly one table as the child.
            Children.Clear();
            Children.Add(table);
        }

        /// <summary>
        /// 暂停需要停止轮询
        /// </summary>
        public override void Pause()
        {
            // Acts only while PLAYING: it clears polling and aborts the worker, so no refresh
            // replaces the paused table.
            if (CurrentState == PlayState.PLAYING)
            {
                polling = false;
                if (table != null)
                {
                    table.IsPause = true;
                }
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                base.Pause();
            }
        }

        /// <summary>
        /// 停止或完成时清空会议内容
        /// </summary>
        public override void Stop()
        {
            // The status is reset on every Stop call, even when the state check below skips the
            // rest.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (table != null)
                {
                    table.IsPause = true;
                    table.Visibility = Visibility.Hidden;
                }

                this.Visibility = Visibility.Hidden;
                // The table is dropped here; only a later ShowTable call builds a new one.
                table = null;
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                base.Stop();
            }
        }

        #region IStatusable
        /// <summary>
        /// Returns the instance built in Prepare, or null if Prepare has not run.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
        #endregion
    }
}
