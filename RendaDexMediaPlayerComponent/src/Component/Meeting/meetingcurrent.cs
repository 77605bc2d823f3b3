/*
 * Shows the booking currently in progress for this device, or a configured text when there is
 * none, and refreshes it on a background loop. Prepare captures the configuration and starts a
 * thread that fetches the current booking over HTTP. The thread posts the result to the UI thread
 * and sleeps for the refresh interval while polling is set. ShowTable builds a CurrentTableElement
 * for a booking, or else shows a BorderTextElement with the "text" setting that is kept across
 * empty refreshes. Pause aborts the loop, Stop also hides the view, and a later Play starts a new
 * thread.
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
using System.Windows.Forms;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.PlayerComponent.Component.Meeting
{
    [Description("meetingcurrent")]
    public class MeetingCurrent : BaseElementView, IStatusable
    {
        /// <summary>
        /// Table for the current booking; Stop hides it and drops the reference.
        /// </summary>
        CurrentTableElement table;

        /// <summary>
        /// Reported through GetStatus; it is null until Prepare has run.
        /// </summary>
        private ElementStatus CurrentStatus;

        private RendaDex.Media.Model.ProgramData.ElementData data;

        /// <summary>
        /// Read by the loop before each fetch; Pause clears it before aborting the thread.
        /// </summary>
        private bool polling;

        private Thread thread;

        /// <summary>
        /// Filled in with the base url and device id; the action requests the booking in progress.
        /// </summary>
        private const string urlPart = "{0}sw.aspx?responderId=booking&action=getcurrentbookingbydeviceid&deviceid={1}";

        private string CurrentPlayItem;

        /// <summary>
        /// Aborts any earlier loop before starting a new one, so a repeated Prepare leaves a single
        /// thread fetching.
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
        /// In state NONE, the thread from Prepare is already running. From any state other than
        /// PLAYING a new polling thread is started and the view is made visible. Missing
        /// configuration ends the element through EmptyComplate on the UI thread.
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
                // An abort caught here is raised again by the runtime after the catch, ending the
                // thread. InvalidOperationException is ignored silently and other errors are
                // logged.
                try
                {
                    Model.SecondaryDB.Booking booking = LoadCurrentMeeting();
                    // The booking, or null, is handed to ShowTable on the UI thread, which owns
                    // the view's children.
                    Dispatcher.BeginInvoke(new Action(() => ShowTable(booking)));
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
                // A failed parse leaves 0, so the 900-second default is restored; "300" would wait
                // five minutes between fetches.
                if (!int.TryParse(data["refreshInterval"], out refreshInter)) refreshInter = 15 * 60;
                Thread.Sleep(TimeSpan.FromSeconds(refreshInter));
            }
        }

        /// <summary>
        /// Returns null when the request fails, the response is empty, "second" is missing or the
        /// array is empty. Only the first array item is used.
        /// </summary>
        private Model.SecondaryDB.Booking LoadCurrentMeeting()
        {
            Model.SecondaryDB.Booking booking = null;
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
                            // Escaped "\/Date(ms)\/" values are converted to local "yyyy-MM-dd
                            // HH:mm:ss" strings before the first item is deserialized.
                            booking = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.SecondaryDB.Booking>(System.Text.RegularExpressions.Regex.Replace(
                            (items[0]).ToString(),
                            @"\\/Date\((\d+)\)\\/",
                            match =>
                            {
                                // Ticks are counted from the Unix epoch, treated as UTC by
                                // ToLocalTime. "\/Date(0)\/" becomes midnight 1970-01-01 UTC
                                // shifted to local time.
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
            return booking;
        }

        private void ShowTable(Model.SecondaryDB.Booking booking)
        {
            // A null booking means there is nothing to show, so the configured "text" replaces the
            // table.
            if (booking == null)
            {
                bool reuseElement = false;
                BorderTextElement textElement = new BorderTextElement();
                // When the view's single child is already a BorderTextElement, matched by type
                // name, it is updated in place and the instance created above is discarded.
                // Repeated empty refreshes therefore restyle one element instead of rebuilding it.
                if (this.Children.Count == 1)
                {
                    UIElement onlyChild = this.Children[0];
                    Type textElementType = typeof(BorderTextElement);
                    if (onlyChild.GetType().Name == textElementType.Name)
                    {
                        textElement = (BorderTextElement)onlyChild;
                        reuseElement = true;
                    }
                }
                double fontSize = 15.0D;
                // Falls back to 15 when "textSize" is missing or not a number.
                if (!double.TryParse(data["textSize"], out fontSize)) fontSize = 15.0D;
                string textColor = "#000000";
                if (!string.IsNullOrEmpty(data["textColor"]))
                {
                    textColor = data["textColor"];
                }
                // FromHtml parses "#RRGGBB" with full alpha, so "#FF0000" gives A=255, R=255, G=0,
                // B=0, which are copied into a WPF Color.
                System.Drawing.Color color = ColorTranslator.FromHtml(textColor);
                System.Windows.Media.Color foreground = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G,
                    color.B);
                textElement.TextFontSize = fontSize;
                textElement.Foreground = new SolidColorBrush(foreground);
                textElement.IsScroll = false;
                textElement.IsFixFontSize = true;
                textElement.Border = new Thickness(0, 0, 0, 0);
                textElement.Text = data["text"];
                // Only a newly created element needs adding; a reused one is already in the tree.
                if (!reuseElement)
                {
                    this.Children.Clear();
                    this.Children.Add(textElement);
                }
                return;
            }
            CurrentPlayItem = data["id"];
            System.Windows.Size elementSize = new System.Windows.Size(element.width, element.height);
            // A new table is built from the booking, the "content" setting and the element's width
            // and height, and replaces whatever was shown.
            table = new CurrentTableElement(booking, data["content"], elementSize);
            this.Children.Clear();
            this.Children.Add(table);
        }

        /// <summary>
        /// Acts only while playing. It stops polling and aborts the thread, leaving the last
        /// content on screen.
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
        /// The status is reset on every call; hiding and aborting happen only from PLAYING or
        /// PAUSED.
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (table != null)
                {
                    table.Visibility = Visibility.Hidden;
                }
                Visibility = Visibility.Hidden;
                this.table = null;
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
