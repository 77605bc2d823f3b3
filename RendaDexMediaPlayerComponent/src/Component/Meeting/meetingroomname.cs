/*
 * Shows the meeting room name returned for this device id as fixed-size, non-scrolling text,
 * refreshed on a background loop. Prepare stores the configuration and starts a thread that, while
 * polling is set, fetches the room over HTTP. The thread posts it to ShowText on the UI thread and
 * sleeps for the refresh interval. ShowText replaces the view's child with a new BorderTextElement
 * styled from "textSize" and "textColor". Pause and Stop abort the thread, and Play starts a new
 * one.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Meeting.Elements;
using System.Windows.Media;
using System.Drawing;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.PlayerComponent.Component.Meeting
{
    [Description("meetingroomname")]
    public class MeetingRoomName : BaseElementView, IStatusable
    {
        private ElementStatus CurrentStatus;

        /// <summary>
        /// Element configuration read through its string indexer; it is set by Prepare, and Play
        /// treats null as nothing to show.
        /// </summary>
        private RendaDex.Media.Model.ProgramData.ElementData data;

        private bool polling;

        private Thread thread;

        /// <summary>
        /// Filled in with the base url and device id; the request goes to the management responder
        /// rather than the booking one.
        /// </summary>
        private const string urlPart = "{0}sw.aspx?responderId=managementResponder&action=getmeetingroombydeviceid&deviceid={1}";

        private string CurrentPlayItem;

        /// <summary>
        /// Any earlier loop is aborted before a new thread starts, so calling Prepare twice keeps
        /// one loop running.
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
        /// Outside states NONE and PLAYING, a fresh polling thread is started and the view is made
        /// visible. Missing configuration completes the element through EmptyComplate.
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
                // An abort caught here is re-raised by the runtime after the catch, so the loop
                // exits. Other exceptions except InvalidOperationException are logged.
                try
                {
                    Model.SecondaryDB.MeetingRoom room = LoadMeetingRoom();
                    Dispatcher.BeginInvoke(new Action(() => ShowText(room)));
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
                    system_clear.FlushMemory();
                }
                int refreshInter = 15 * 60;
                // Parse failure leaves 0, so the 900-second default is reapplied. The setting is
                // reread on every pass.
                if (!int.TryParse(data["refreshInterval"], out refreshInter)) refreshInter = 15 * 60;
                Thread.Sleep(TimeSpan.FromSeconds(refreshInter));
            }
        }

        /// <summary>
        /// Starts from a new MeetingRoom, so a failed request, empty response or empty array
        /// returns that empty instance rather than null. Only the first array item is used.
        /// </summary>
        private Model.SecondaryDB.MeetingRoom LoadMeetingRoom()
        {
            Model.SecondaryDB.MeetingRoom room = new Model.SecondaryDB.MeetingRoom();
            try
            {
                string id = element.DataProvider.DeviceID;
                string url = data["url"];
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
                    Newtonsoft.Json.Linq.JToken secondDBModels = ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(response))["second"];
                    if (secondDBModels != null)
                    {
                        Newtonsoft.Json.Linq.JArray items = secondDBModels as Newtonsoft.Json.Linq.JArray;
                        if (items.Count > 0)
                        {
                            // Escaped "\/Date(ms)\/" values are rewritten to local date strings
                            // before the first item is deserialized into a MeetingRoom.
                            room = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.SecondaryDB.MeetingRoom>(System.Text.RegularExpressions.Regex.Replace(
                            (items[0]).ToString(),
                            @"\\/Date\((\d+)\)\\/",
                            match =>
                            {
                                // "\/Date(86400000)\/" becomes 1970-01-02 00:00 UTC, which is
                                // converted to local time before formatting.
                                DateTime dt = new DateTime(1970, 1, 1);
                                dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                                dt = dt.ToLocalTime();
                                return dt.ToString("yyyy-MM-dd HH:mm:ss");
                            }));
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
            return room;
        }

        private void ShowText(Model.SecondaryDB.MeetingRoom room)
        {
            CurrentPlayItem = data["id"];
            // The room is null only when deserializing the first item yields null, because
            // LoadMeetingRoom starts from a new instance; the view is then emptied.
            if (room == null)
            {
                this.Children.Clear();
                return;
            }
            double fontSize = 15.0D;
            // Falls back to 15 when "textSize" is missing or not a number.
            if (!double.TryParse(data["textSize"], out fontSize)) fontSize = 15.0D;
            string textColor = "#000000";
            if (!string.IsNullOrEmpty(data["textColor"]))
            {
                textColor = data["textColor"];
            }
            // "#336699" parses to A=255, R=51, G=102, B=153, which are copied into the WPF brush
            // color.
            System.Drawing.Color color = ColorTranslator.FromHtml(textColor);
            System.Windows.Media.Color foreground = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G,
              color.B);
            // A new element is built on every refresh and replaces the previous one.
            BorderTextElement border = new BorderTextElement();
            border.TextFontSize = fontSize;
            border.Foreground = new SolidColorBrush(foreground);
            border.IsScroll = false;
            border.IsFixFontSize = true;
            border.Border = new Thickness(0, 0, 0, 0);
            border.Text = room.RoomName;
            this.Children.Clear();
            this.Children.Add(border);
        }

        /// <summary>
        /// Acts only while playing; polling stops and the thread is aborted, leaving the current
        /// name shown.
        /// </summary>
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                polling = false;
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                base.Pause();
            }
        }

        /// <summary>
        /// Hides the view but keeps its child, so after a later Play the last name shows until the
        /// new thread's first fetch completes.
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                Visibility = Visibility.Hidden;
                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
                base.Stop();
            }
        }

        /// <summary>
        /// Returns null before Prepare has run.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }


}
