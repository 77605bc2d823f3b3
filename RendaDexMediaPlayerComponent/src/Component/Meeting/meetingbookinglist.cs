/*
 * Shows a paged table of meeting bookings for this device, fetched over HTTP and refreshed on a
 * background loop. Prepare reads the element's configuration and starts a thread that runs while
 * polling is set. Each pass downloads and parses the booking list, posts it to the UI thread
 * through the Dispatcher, then sleeps for the configured refresh interval. ShowTable swaps in a
 * new MeetingTableElement on each refresh. Pause and Stop end the loop, and a later Play starts a
 * new thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Meeting.Elements;
using System.Windows.Forms;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.PlayerComponent.Component.Meeting
{
    [Description("meetingbookinglist")]
    public class MeetingBookingList : BaseElementView, IStatusable
    {
        /// <summary>
        /// Table currently on screen; it is replaced on each refresh, so Pause and Stop act on the
        /// latest one.
        /// </summary>
        MeetingTableElement table;

        /// <summary>
        /// Reported through GetStatus; it is null until Prepare has run.
        /// </summary>
        private ElementStatus CurrentStatus;

        private RendaDex.Media.Model.ProgramData.ElementData data;

        /// <summary>
        /// Read by the loop before each fetch, so clearing it ends the loop after its current wait.
        /// </summary>
        private bool polling;

        private Thread thread;

        /// <summary>
        /// Filled in by LoadMeetingDatas with the base url (ending in '/') and the device id.
        /// </summary>
        private const string urlPart = "{0}sw.aspx?responderId=booking&action=getbookinglistbydeviceid&deviceid={1}";

        private string CurrentPlayItem;

        /// <summary>
        /// Any earlier loop is aborted before the new one starts, so calling Prepare again does not
        /// leave two threads fetching.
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
            thread = new Thread(ThreadRun);
            thread.IsBackground = true;
            thread.Start();
            base.Prepare();
        }

        /// <summary>
        /// In state NONE, Play relies on the thread Prepare already started. From any state other
        /// than PLAYING it unfreezes a paused table, starts a new polling thread and shows the view
        /// again. Missing configuration ends the element at once through EmptyComplate on the UI
        /// thread.
        /// </summary>
        public override void Play()
        {
            if (data == null)
            {
                Dispatcher.BeginInvoke(new Action(() => element.EmptyComplate()));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            if (CurrentState != PlayState.NONE)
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
                thread = new Thread(ThreadRun);
                thread.IsBackground = true;
                thread.Start();
                Visibility = Visibility.Visible;
            }
            base.Play();
        }

        private void ThreadRun()
        {
            while (polling)
            {
                // An abort is caught here, but the runtime raises it again after the catch, so the
                // thread still ends. InvalidOperationException is dropped without logging, and
                // other failures are logged before the next wait.
                try
                {
                    List<Model.SecondaryDB.Booking> list = LoadMeetingDatas();
                    // The list is rendered on the UI thread, because WPF children can only be
                    // changed there.
                    Dispatcher.BeginInvoke(new Action(() =>ShowTable(list)));
                }
                catch (ThreadAbortException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (Exception e)
                {
                    LogManger.log.Error(e);
                }
                finally
                {
                    // Runs after every pass, whether it failed or not.
                    system_clear.FlushMemory();
                }
                int refreshInter = 15 * 60;
                // TryParse sets refreshInter to 0 on failure, which is why it is reset. A missing
                // or non-numeric value gives 900 seconds, and "60" gives one minute.
                if (!int.TryParse(data["refreshInterval"], out refreshInter)) refreshInter = 15 * 60;
                Thread.Sleep(TimeSpan.FromSeconds(refreshInter));
            }
        }

        /// <summary>
        /// Returns the bookings parsed before any error, so a failed request or bad JSON yields an
        /// empty or partial list rather than null.
        /// </summary>
        private List<Model.SecondaryDB.Booking> LoadMeetingDatas()
        {
            List<Model.SecondaryDB.Booking> list = new List<Model.SecondaryDB.Booking>();
            try
            {
                string id = element.DataProvider.DeviceID;

                string url = data["url"];
                // Only a missing trailing slash is added, so "base" and "base/" both become
                // "base/sw.aspx?...".
                if (!(url.Trim().EndsWith("/")))
                {
                    url += "/";
                }
                string targetUrl = string.Format(urlPart, url, id);
                HttpClient httpClient = new HttpClient();
                string response = httpClient.Get(targetUrl, 300000, null);

                Model.Web.ResponseModel model = new Model.Web.ResponseModel();
                if (!string.IsNullOrEmpty(response))
                {
                    // The response must be a JSON object; its "second" property holds the booking
                    // array.
                    Newtonsoft.Json.Linq.JToken secondDBModels = ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(response))["second"];
                    if (secondDBModels != null)
                    {
                        Newtonsoft.Json.Linq.JArray items = secondDBModels as Newtonsoft.Json.Linq.JArray;
                        for (int i = 0; i < items.Count; i++)
                        {
                            // Escaped "\/Date(ms)\/" values in each item's JSON are rewritten as
                            // plain local date strings before it is deserialized into a Booking.
                            Model.SecondaryDB.Booking booking = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.SecondaryDB.Booking>(System.Text.RegularExpressions.Regex.Replace(
                            (items[i]).ToString(),
                            @"\\/Date\((\d+)\)\\/",
                            match =>
                            {
                                // The Kind is Unspecified, which ToLocalTime treats as UTC.
                                // "\/Date(3600000)\/" becomes 1970-01-01 01:00 UTC and is written
                                // as "1970-01-01 09:00:00" on a UTC+8 machine.
                                DateTime dt = new DateTime(1970, 1, 1);
                                dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                                dt = dt.ToLocalTime();
                                return dt.ToString("yyyy-MM-dd HH:mm:ss");
                            }));
                            // An item that deserializes to null, such as a JSON null, is skipped.
                            if (booking != null)
                            {
                                list.Add(booking);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                LogManger.log.Error(e);
            }
            return list;
        }

        private void ShowTable(List<Model.SecondaryDB.Booking> list)
        {
            CurrentPlayItem = data["id"];
            int pageItemCount = 15;//默认一行15 条数据
            // The "pageInterval" setting supplies the rows per page. TryParse zeroes the value on
            // failure, so it is reset to 15.
            if (!int.TryParse(data["pageInterval"], out pageItemCount)) pageItemCount = 15;
            Size elementSize = new Size(element.width, element.height);
            table = new MeetingTableElement(list, data["content"], pageItemCount, elementSize, "HH:mm:ss");
            this.Children.Clear();
            this.Children.Add(table);
        }

        /// <summary>
        /// Acts only while playing. It stops polling, freezes the table and aborts the thread, so
        /// no refresh replaces the frozen table.
        /// </summary>
        public override void Pause()
        {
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
        /// The status is reset on every call, even when neither playing nor paused. The hidden
        /// table is dropped, and the refresh after the next Play builds a new one.
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (table != null)
                {
                    table.IsPause = true;
                    table.Visibility = Visibility.Hidden;
                }
                Visibility = Visibility.Hidden;
                table = null;
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                base.Stop();
            }
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
