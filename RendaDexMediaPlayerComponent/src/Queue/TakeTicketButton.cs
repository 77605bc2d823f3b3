/*
 * A kiosk button that takes a queue ticket from a web service and prints it on a receipt printer.
 * Prepare loads the up/down images, Play builds the caption and waiting-count text from element
 * settings, and a DispatcherTimer polls the server to refresh the waiting count. A press, through
 * the mouse handler or OnAction("click"), runs the same sequence: throttle check, opening-hours
 * check, optional ID card, phone or IC card input, then OnTakeTicket. OnTakeTicket probes the
 * printer, requests the ticket, optionally fetches a QR image path, and posts the print job to the
 * UI dispatcher. The static _isActionComplate flag and complateTimer.IsEnabled mark a ticket as in
 * progress, and every exit path restores both.
 */
namespace RendaDex.Media.PlayerComponent.Queue
{
    using Media.PlayerComponent.Component.Queue;
    using Media.PlayerComponent.Data;
    using Media.PlayerComponent.Implements;
    using Media.Constant;
    using Media.Model.ProgramData;
    using Media.Model.Other;
    using Media.Model.Web;
    using Media.PlayerComponent.Core;
    using Media.PlayerComponent.Util;
    using Media.Serialization;
    using ixneNor;
    using System;
    using System.Threading.Tasks;
    using Media.NetWork;
    using IxneNor;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Web;
    using System.Collections.Generic;
    using Media.Localization;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Configuration;
    using IxneNor.Printer;
    using static HSCardReader.SdtapiCardReader;
    using static NYCardReader.SynjonesCardReader;
    using static YACardReader.YinanCardReader;

    /// <summary>
    /// Queue element that reacts both to direct mouse clicks and to action strings delivered
    /// through OnActionlistener.OnAction.
    /// </summary>
    [Description("taketicketbutton")]
    public class TakeTicketButton : BaseInterationElementView, OnActionlistener
    {
        /// <summary>
        /// Win32 winmm PlaySound, used only by Play_MusicFile to play a local wav file.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern bool PlaySound(string pszSound, int hmod, int fdwSound);

        /// <summary>
        /// Flag values passed to PlaySound; Play_MusicFile combines SND_SYSTEM with SND_FILENAME so
        /// the first argument is read as a file path.
        /// </summary>
        public const int SND_FILENAME = 0x00020000;
        public const int SND_ASYNC = 0x0001;
        public const int SND_SYNC = 0x0000;
        public const int SND_SYSTEM = 0x200000;

        /// <summary>
        /// State keys accepted by SetBackground; OnAction also compares incoming event strings
        /// against them.
        /// </summary>
        private const string STATE_UP = "up";
        private const string STATE_DOWN = "down";

        /// <summary>
        /// Folder named Music beside the assembly, holding the alert sound played when the printer
        /// reports it is out of paper.
        /// </summary>
        private static string MusicFolder
        {
            get
            {
                return Path.Combine(FileHelper.AssemblyFolder, "Music");
            }
        }

        /// <summary>
        /// Rebuilt from mData.Items on every read, so edits to the element data take effect on the
        /// next click. Each item whose type is timeLimit gives one window, with beginTime and
        /// endTime given as hour:minute text.
        /// </summary>
        private List<TimeLimit> TimeLimits
        {
            get
            {
                List<TimeLimit> list = new List<TimeLimit>();
                foreach (ItemData item in mData.Items)
                {
                    if (item["type"] == "timeLimit")
                    {
                        TimeLimit limit = new TimeLimit();
                        DateTime time = DateTime.Now;
                        // Prefixes today's date and appends seconds, so a beginTime of 08:30
                        // becomes today's date followed by 08:30:00; TryParse overwrites time with
                        // the result, or DateTime.MinValue on failure.
                        DateTime.TryParse(time.ToString("yyyy-MM-dd ") + item["beginTime"] + ":00", out time);
                        limit.StartTime = time;
                        // The date for the end time is taken from the start value just parsed, so
                        // the start must be parsed first and both ends share one day.
                        DateTime.TryParse(time.ToString("yyyy-MM-dd ") + item["endTime"] + ":00", out time);
                        limit.EndTime = time;
                        list.Add(limit);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Fallback images in the BtnImage folder under the application base directory, used by
        /// Prepare when the configured images are missing.
        /// </summary>
        private string DEFAULT_UP = AppDomain.CurrentDomain.BaseDirectory + "BtnImage\\up.png";
        private string DEFAULT_DOWN = AppDomain.CurrentDomain.BaseDirectory + "BtnImage\\down.png";

        private string mDownImageSrc = "";
        private string mUpImageSrc = "";
        private ElementData mData;

        private TextBlock mainTextBlock;
        private TextBlock waitTextBlock;
        private PromptWindow promptWindow = null;

        private string serverTypeName = "";
        private string serverTypeID;
        /// <summary>
        /// Seconds between waiting-count refreshes; InitButton resets it from refreshTime and Play
        /// applies it to complateTimer.
        /// </summary>
        private double refreshInterva = 15.0;
        /// <summary>
        /// Minimum gap between tickets, compared against elapsed milliseconds, so the default of
        /// 300 means 300 ms.
        /// </summary>
        private double takeTicketInterval = 300.0;
        private bool showWaiting = true;
        private string dataUrl;
        private string wecharturl;

        /// <summary>
        /// Time of the last accepted press; MinValue lets the very first press pass the throttle.
        /// </summary>
        private DateTime _lastTakeTicketTime = DateTime.MinValue;
        /// <summary>
        /// Static, so it is shared by every TakeTicketButton instance: while one button is issuing
        /// a ticket, OnAction("click") on any of them is ignored.
        /// </summary>
        private static bool _isActionComplate = true;
        /// <summary>
        /// Print template text for this service type, filled in the background by InitButton or
        /// synchronously by OnTakeTicket.
        /// </summary>
        private string config = null;

        /// <summary>
        /// Drives the periodic waiting-count refresh; it is disabled while a ticket is being taken
        /// and re-enabled when the attempt ends.
        /// </summary>
        private DispatcherTimer complateTimer;

        public TakeTicketButton()
        {
            // Passing true for handledEventsToo makes the handler run even when a child element
            // has already marked MouseUp as handled.
            this.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(ClickEventHandler), true);

            // The timer is created stopped and only started by Play, once refreshInterva is known.
            this.complateTimer = new DispatcherTimer();
            this.complateTimer.Tick += this.complateTimer_Tick;
            this.complateTimer.Stop();
        }

        /// <summary>
        /// Direct click path: runs the whole ticket flow on the UI thread and blocks it while modal
        /// input windows and OnTakeTicket wait. It mirrors OnAction's click branch but does not
        /// check _isActionComplate.
        /// </summary>
        private void ClickEventHandler(object sender, MouseEventArgs e)
        {
            // Clicks are ignored unless the element is currently playing, for example while
            // paused.
            if (this.CurrentState != PlayState.PLAYING)
            {
                return;
            }
            try
            {
                // Throttle: with takeTicketInterval 300, a second click 200 ms after the last
                // accepted one only shows the too-fast prompt.
                if ((DateTime.Now - this._lastTakeTicketTime).TotalMilliseconds < this.takeTicketInterval)
                {
                    this.ShowPrompt(LocalizationManager.Get("NUMBER_FAST"), false, 2.0);
                    return;
                }

                this.SetBackground(STATE_DOWN);
                // Marks a ticket as in progress and pauses the refresh timer; each return path
                // below sets both back.
                _isActionComplate = false;
                this.complateTimer.IsEnabled = false;

                string idCardNo = "";
                string cardName = "";
                string phoneNum = "";
                bool isphone = false, isidCard = false, identityCardValidation = false, iccardvalidation = false;
                bool.TryParse(mData["isphone"], out isphone);
                bool.TryParse(mData["isidCard"], out isidCard);
                bool.TryParse(mData["identityCardValidation"], out identityCardValidation);
                bool.TryParse(mData["iccardvalidation"], out iccardvalidation);
                int limitNumber;
                int.TryParse(mData["limitNumber"], out limitNumber);
                // Without ID card input the throttle timestamp is taken now; when isidCard is set
                // it is only taken after card validation succeeds, so a cancelled card read does
                // not block the next press.
                if (!isidCard)
                {
                    _lastTakeTicketTime = DateTime.Now;
                }
                var curTime = DateTime.Now;
                // With no timeLimit items configured, InTimeLimit returns false and every press is
                // refused.
                if (!InTimeLimit(curTime, TimeLimits))
                {
                    ShowPrompt(LocalizationManager.Get("CANNOTBETAKEN"), false, 2.0);
                    _isActionComplate = true;
                    this.complateTimer.IsEnabled = true;
                    SetBackground(STATE_UP);
                    return;
                }
                // Input modes are exclusive and checked in this order: card-reader validation wins
                // over typed ID or phone input, which wins over IC card reading.
                if (identityCardValidation)
                {
                    if (!this.ValidIDCard(isidCard, out idCardNo, out cardName, out phoneNum, true, isphone, false))
                    {
                        _isActionComplate = true;
                        this.complateTimer.IsEnabled = true;
                        this.SetBackground(STATE_UP);
                        return;
                    }
                    // Card validation can take a while, so the throttle restarts from the moment
                    // validation finished.
                    _lastTakeTicketTime = DateTime.Now;
                }
                else if (isidCard || isphone)
                {
                    // A cancelled input dialog ends the attempt without contacting the server.
                    if (!this.InputNumbers(isidCard, isphone, out idCardNo, out phoneNum))
                    {
                        _isActionComplate = true;
                        this.complateTimer.IsEnabled = true;
                        this.SetBackground(STATE_UP);
                        return;
                    }
                }
                else if (iccardvalidation)
                {
                    // IC card mode replaces the per-person limit with limitICNumber; the card
                    // number comes from a static property that the modal window fills.
                    int.TryParse(mData["limitICNumber"], out limitNumber);
                    ReadICCardWindow window = new ReadICCardWindow();
                    window.ShowDialog();
                    idCardNo = ReadICCardWindow.ICCardNumber;
                    window.Close();
                }
                // The waiting prompt stays up while OnTakeTicket runs synchronously and is hidden
                // right after it returns.
                this.ShowWaiting(LocalizationManager.Get("LOOKATTHENUMBER"));
                this.OnTakeTicket(idCardNo, phoneNum, cardName, limitNumber);
                this.HidePromptWindow();
                _isActionComplate = true;
                this.complateTimer.IsEnabled = true;
                SetBackground(STATE_UP);
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
                this.ShowPrompt(LocalizationManager.Get("QUEUE_ERROR"), false, 2.0);
                _isActionComplate = true;
                this.complateTimer.IsEnabled = true;
                this.SetBackground(STATE_UP);
            }
            finally
            {
                // Returns keyboard focus to the main window after the modal input or prompt
                // windows shown during the flow.
                Application.Current.MainWindow.Focus();
            }
        }

        /// <summary>
        /// Each tick first asks element.OnComplate() and stops the timer once it returns true, then
        /// refreshes the waiting count either way.
        /// </summary>
        private void complateTimer_Tick(object sender, EventArgs e)
        {
            if (element.OnComplate())
            {
                this.complateTimer.Stop();
            }
            this.SetWaitPersion();
        }

        /// <summary>
        /// Each prompt helper closes the previous PromptWindow before creating a new one, so at
        /// most one prompt window is kept in promptWindow.
        /// </summary>
        private void ShowPrompt(string msg, bool button, double second = 5.0)
        {
            if (promptWindow != null)
            {
                this.HidePromptWindow();
                promptWindow.Close();
            }

            promptWindow = new PromptWindow();
            promptWindow.Show(msg, second, button);
        }

        /// <summary>
        /// Same replace-then-show sequence as ShowPrompt, but uses the window's error presentation.
        /// </summary>
        private void ShowError(string msg)
        {
            if (promptWindow != null)
            {
                this.HidePromptWindow();
                promptWindow.Close();
            }
            promptWindow = new PromptWindow();
            promptWindow.ShowError(msg);
        }

        /// <summary>
        /// Shows the window's waiting presentation, which OnTakeTicket's callers later hide through
        /// HidePromptWindow.
        /// </summary>
        private void ShowWaiting(string msg)
        {
            if (promptWindow != null)
            {
                this.HidePromptWindow();
                promptWindow.Close();
            }
            promptWindow = new PromptWindow();
            promptWindow.ShowWaiting(msg);
        }

        /// <summary>
        /// Only hides the current prompt window and does not close it; it assumes a prompt has
        /// already been created.
        /// </summary>
        private void HidePromptWindow()
        {
            promptWindow.HideWindow();
        }

        /// <summary>
        /// Resolves the up and down background images relative to the data provider's file prefix
        /// and registers them in BitmapPool, which SetBackground later reads from.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            mData = element.ElementData;
            string bgImage_up = mData["background_up"];
            string bgImage_down = mData["background_down"];
            string localPrefix = element.DataProvider.FilePrefix;
            string upImagePath = string.Empty;
            bool checkUpFileResult = false;
            bool checkDownFileResult = false;
            if (!string.IsNullOrWhiteSpace(bgImage_up))
            {
                upImagePath = localPrefix + bgImage_up;
                upImagePath = upImagePath.Replace("/", "\\"); //兼容有些机器无法解析
                if (File.Exists(upImagePath))
                {
                    checkUpFileResult = true;
                }
            }
            if (checkUpFileResult)
            {
                mUpImageSrc = upImagePath;
            }
            else
            {
                mUpImageSrc = DEFAULT_UP;
            }
            string downImagePath = string.Empty;
            if (!string.IsNullOrWhiteSpace(bgImage_down))
            {
                downImagePath = localPrefix + bgImage_down;
                downImagePath = downImagePath.Replace("/", "\\"); //兼容有些机器无法解析
                if (File.Exists(downImagePath))
                {
                    checkDownFileResult = true;
                }
            }
            // Fallback order for the pressed image: configured down image, then the configured up
            // image, then the default down image, so a button with only an up image does not
            // change when pressed.
            if (checkDownFileResult)
            {
                mDownImageSrc = downImagePath;
            }
            else if (checkUpFileResult)
            {
                mDownImageSrc = upImagePath;
            }
            else
            {
                mDownImageSrc = DEFAULT_DOWN;
            }

            // Both paths must be registered here because SetBackground fetches them from
            // BitmapPool by the same key.
            BitmapPool.RegisterBitmap(mUpImageSrc);
            BitmapPool.RegisterBitmap(mDownImageSrc);
            bool isTopmost = false;
            bool.TryParse(mData["topmost"], out isTopmost);
            // The topmost setting lifts the button to the top-mask z-index so overlays do not
            // cover it.
            if (isTopmost)
            {
                Panel.SetZIndex(this, Core.ElementZIndex.TopMask);
            }
        }

        /// <summary>
        /// A second Play while already playing is ignored. Resuming from pause only re-enables the
        /// timer, while a fresh play starts it; the layout is rebuilt each time.
        /// </summary>
        public override void Play()
        {

            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            if (CurrentState == PlayState.PAUSED)
            {
                complateTimer.IsEnabled = true;
            }
            else
            {
                complateTimer.Start();
            }
            this.Visibility = Visibility.Visible;
            // InitButton must run before the interval is set because it reads refreshTime into
            // refreshInterva.
            InitButton();
            // Example: a refreshTime of 30 gives a refresh every 30 seconds; a missing or
            // non-numeric value falls back to 15.
            complateTimer.Interval = TimeSpan.FromSeconds(refreshInterva);
            this.SetBackground(STATE_UP);
            this.SetWaitPersion();
            base.Play();
        }

        /// <summary>
        /// Reads all display and network settings from mData and rebuilds the caption and
        /// waiting-count text blocks, replacing any previous children.
        /// </summary>
        private void InitButton()
        {

            // An empty waitingPersons value hides the count; a non-boolean value also ends up
            // false because TryParse sets its output to false on failure.
            if (!string.IsNullOrEmpty(mData["waitingPersons"]))
            {
                bool.TryParse(mData["waitingPersons"], out showWaiting);
            }
            else
            {
                showWaiting = false;
            }
            serverTypeID = mData["serverTypeID"];

            // Starts loading the print template in the background so the first ticket does not
            // have to wait for it; OnTakeTicket loads it synchronously if it is still empty.
            if (string.IsNullOrWhiteSpace(config))
            {
                Task.Factory.StartNew(() =>
                {
                    config = GetPrintConfig();
                });
            }
            string typeName = mData["serverTypeName"];
            string aliasName = mData["aliasName"];
            // aliasName, when set, replaces the service type name both on the button and on the
            // printed ticket.
            if (string.IsNullOrEmpty(aliasName))
            {
                serverTypeName = typeName;
            }
            else
            {
                serverTypeName = aliasName;
            }

            // Timing settings are reset to defaults before parsing, so a value from an earlier
            // Play does not survive a setting that was since cleared.
            refreshInterva = 15.0;
            if (!string.IsNullOrEmpty(mData["refreshTime"]))
            {
                if (!double.TryParse(mData["refreshTime"], out refreshInterva)) refreshInterva = 15.0;
            }
            takeTicketInterval = 300.0;
            if (!string.IsNullOrEmpty(mData["takeTicketInterval"]))
            {
                if (!double.TryParse(mData["takeTicketInterval"], out takeTicketInterval)) takeTicketInterval = 300.0;
            }

            dataUrl = mData["url"];
            wecharturl = mData["wechartport"];
            String fontFamily = this.mData["font"];
            if (string.IsNullOrEmpty(fontFamily))
            {
                fontFamily = "SimHei";
            }
            string wFont = this.mData["wFont"];
            if (string.IsNullOrEmpty(wFont))
            {
                wFont = "SimHei";
            }

            double fontSize = 40;
            if (!string.IsNullOrEmpty(this.mData["fontSize"]))
            {
                if (!double.TryParse(this.mData["fontSize"], out fontSize)) fontSize = 40;
            }
            double wFontSize = 20;
            if (!string.IsNullOrEmpty(this.mData["wFontSize"]))
            {
                if (!double.TryParse(this.mData["wFontSize"], out wFontSize)) wFontSize = 20;
            }

            string color = "#000000";
            if (!string.IsNullOrEmpty(this.mData["textColor"]))
            {
                color = this.mData["textColor"];
            }
            // ColorTranslator accepts HTML colour text such as #000000 or a colour name; its ARGB
            // parts are copied into a WPF colour.
            System.Drawing.Color dcolor = System.Drawing.ColorTranslator.FromHtml(color);
            System.Windows.Media.Color mColor = System.Windows.Media.Color.FromArgb(dcolor.A, dcolor.R, dcolor.G, dcolor.B);

            string wColor = "#000000";
            if (!string.IsNullOrEmpty(this.mData["wTextColor"]))
            {
                wColor = this.mData["wTextColor"];
            }
            System.Drawing.Color dwColor = System.Drawing.ColorTranslator.FromHtml(wColor);
            System.Windows.Media.Color wmColor = System.Windows.Media.Color.FromArgb(dwColor.A, dwColor.R, dwColor.G, dwColor.B);

            string textStyle = this.mData["style"];
            string wStyle = this.mData["wStyle"];

            mainTextBlock = new TextBlock();

            // The caption text is only set from an alias; without one the main text block stays
            // empty.
            if (!string.IsNullOrEmpty(aliasName))
            {
                // Splits on the two-character sequence backslash-n typed in the setting, so
                // Hall\nA shows on two lines.
                var tmps = serverTypeName.Split(new string[] { "\\n" }, StringSplitOptions.None);
                var sb = new StringBuilder();
                foreach (var tmp in tmps)
                {
                    sb.AppendLine(tmp);
                }
                // AppendLine adds Environment.NewLine, two characters on Windows, after each part;
                // removing the last two characters drops the trailing line break.
                sb.Remove(sb.Length - 2, 2);
                mainTextBlock.Text = sb.ToString();
            }

            mainTextBlock.FontSize = fontSize;
            mainTextBlock.Foreground = new SolidColorBrush(mColor);
            mainTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mainTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mainTextBlock.FontFamily = new FontFamily(fontFamily);
            if (!string.IsNullOrEmpty(textStyle))
            {
                if (textStyle.ToLower() == "bold")
                {
                    mainTextBlock.FontWeight = FontWeights.Bold;
                }
                else if (textStyle.ToLower() == "italic")
                {
                    mainTextBlock.FontStyle = FontStyles.Italic;
                }
                else if (textStyle.ToLower() == "underline")
                {
                    mainTextBlock.TextDecorations = TextDecorations.Underline;
                }
            }

            var waitCountPaddingBottom = mData["waitCountPaddingBottom"];
            var waitTextColor = mData["wTextColor"];
            waitTextBlock = new TextBlock();
            // The interpolation yields a literal zero, so the count starts at 0 until the first
            // refresh arrives.
            waitTextBlock.Text = $"{LocalizationManager.Get("QUEUE_WAITING")}:{0}";
            waitTextBlock.FontSize = wFontSize;
            waitTextBlock.Foreground = new SolidColorBrush(wmColor);
            waitTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            waitTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            // double.Parse throws on a non-numeric waitCountPaddingBottom, unlike the TryParse
            // fallbacks above; an empty value gives a 10-pixel bottom margin.
            waitTextBlock.Margin = new Thickness(0, 0, 0, double.Parse(string.IsNullOrEmpty(waitCountPaddingBottom) ? "10" : waitCountPaddingBottom));
            waitTextBlock.FontFamily = new FontFamily(wFont);
            // This second assignment is the one that takes effect: an empty wTextColor gives white
            // text, not the black default prepared above.
            waitTextBlock.Foreground = string.IsNullOrEmpty(waitTextColor) ? Brushes.White : new SolidColorBrush((Color)ColorConverter.ConvertFromString(waitTextColor));
            waitTextBlock.Visibility = showWaiting ? Visibility.Visible : Visibility.Hidden;
            if (!string.IsNullOrEmpty(wStyle))
            {
                if (wStyle.ToLower() == "bold")
                {
                    waitTextBlock.FontWeight = FontWeights.Bold;
                }
                else if (wStyle.ToLower() == "italic")
                {
                    waitTextBlock.FontStyle = FontStyles.Italic;
                }
                else if (wStyle.ToLower() == "underline")
                {
                    waitTextBlock.TextDecorations = TextDecorations.Underline;
                }
            }

            Grid grid = new Grid();

            grid.Children.Add(mainTextBlock);
            grid.Children.Add(waitTextBlock);

            this.Children.Clear();
            this.Children.Add(grid);
        }

        /// <summary>
        /// Fetches the count on a worker thread and writes it back through the dispatcher, since
        /// the text block may only be touched on the UI thread.
        /// </summary>
        private void SetWaitPersion()
        {
            if (!this.showWaiting)
            {
                return;
            }

            // Nothing happens when the count is hidden, so no request is sent.
            Task.Factory.StartNew(() =>
            {
                int count = GetWaitPersion();
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    waitTextBlock.Text = $"{LocalizationManager.Get("QUEUE_WAITING")}:{count}";
                }));
            });
        }

        /// <summary>
        /// Returns the number of people waiting for serverTypeID, read from the JSON field second;
        /// any failure is logged and yields 0.
        /// </summary>
        private int GetWaitPersion()
        {
            int waitingPersion = 0;
            try
            {
                string dataUrl = null;
                // Without a configured url the data provider's server address and web port are
                // used; a configured url gets a trailing slash so the page name can be appended.
                if (string.IsNullOrEmpty(this.dataUrl))
                {
                    dataUrl = $"http://{element.DataProvider.ServerIP}:{element.DataProvider.WebPort}/";
                }
                else
                {
                    dataUrl = this.dataUrl;
                    if (!dataUrl.Trim().EndsWith("/"))
                    {
                        dataUrl += "/";
                    }
                }
                string url = $"{dataUrl}sw.aspx?responderId=queuerecord&action=getwaitpersioncount&typeID={serverTypeID}";
                LogManger.log.Info(url);
                HttpClient client = new HttpClient();
                var responseStr = client.Get(url, Timeout: 10000);
                if (!string.IsNullOrEmpty(responseStr))
                {
                    // A response that is not a JSON object makes the as-cast give null, and the
                    // indexer then throws into the general catch, returning 0.
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject(responseStr) as Newtonsoft.Json.Linq.JObject;
                    {
                        var second = json["second"];
                        if (second != null)
                        {
                            int.TryParse(second.ToString(), out waitingPersion);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Ignore this ThreadAbortException.
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
            }

            return waitingPersion;
        }

        /// <summary>
        /// Same base-address rule as GetWaitPersion: the configured url with a trailing slash, or
        /// the data provider's server and web port.
        /// </summary>
        private string GetDataUrl()
        {
            string dataUrl = null;
            if (string.IsNullOrEmpty(this.dataUrl))
            {
                dataUrl = $"http://{element.DataProvider.ServerIP}:{element.DataProvider.WebPort}/";
            }
            else
            {
                dataUrl = this.dataUrl;
                if (!dataUrl.Trim().EndsWith("/"))
                {
                    dataUrl += "/";
                }
            }
            return dataUrl;

        }

        /// <summary>
        /// Calls the server's taketicket action and unpacks the JSON fields first (success flag),
        /// second (ticket object), third (waiting count) and fourth (window list or error text).
        /// Returns false with a localized msg on failure; OnTakeTicket still treats an empty queue
        /// as failure even when this returns true.
        /// </summary>
        private bool TakeTicket(string idCardNo, string phonenum, string cardName, int limitNumber, out int waitingPersion, out string waitingWindow, out string winname, out string queue, out string msg, out string id, out int waittime)
        {
            bool ret = false;
            queue = null;
            id = "";
            waitingPersion = 0;
            waitingWindow = "";
            winname = "";
            msg = "";
            LogManger.log.Info("2222222222222222222222");
            waittime = 0;
            string dataUrl = this.GetDataUrl();

            try
            {
                LogManger.log.Info("3333333333333333333333");
                HttpClient client = new HttpClient();

                // NUL characters from card readers are stripped and the value trimmed before URL
                // encoding; the phone number is inserted unencoded.
                if (!string.IsNullOrEmpty(idCardNo))
                {
                    idCardNo = System.Web.HttpUtility.UrlEncode(idCardNo.Replace("\0", "").Trim());
                }

                if (!string.IsNullOrWhiteSpace(cardName))
                {
                    cardName = System.Web.HttpUtility.UrlEncode(cardName.Replace("\0", "").Trim());
                }

                // limitNumber is the per-person ticket limit from the element settings, or
                // limitICNumber in IC card mode.
                string url = $"{dataUrl}sw.aspx?responderId=queuerecord&action=taketicket&typeID={serverTypeID}&idCardNo={idCardNo}&cardName={cardName}&limitNumber={limitNumber}&phone={phonenum}";
                LogManger.log.Info(url);
                var responseStr = client.Get(url, Timeout: 10000);
                if (!string.IsNullOrEmpty(responseStr))
                {
                    LogManger.log.Info(responseStr);
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject(responseStr) as Newtonsoft.Json.Linq.JObject;
                    // When first is missing, nothing is parsed and the method returns true with
                    // queue still null.
                    var first = json["first"];
                    if (first != null)
                    {
                        // On failure the server's error text is in fourth, after removing a WCF
                        // prefix; two exact messages and one partial match map to specific
                        // localized keys, and anything else is logged and reported as a general
                        // queue error.
                        if (first.ToString().ToLower() == "false")
                        {
                            if (json["fourth"] != null)
                            {
                                
                                var errMsg=json["fourth"].ToString().Replace("WCF: ","");
                                if (errMsg == "业务不存在")
                                {
                                    msg = LocalizationManager.Get("QUEUE_ERROR_101");
                                    return false;
                                }
                                else if (errMsg == "超出取号数量限制")
                                {
                                    msg = LocalizationManager.Get("QUEUE_ERROR_102");
                                    return false;
                                }
                                else if (errMsg.Contains("取号错误"))
                                {
                                    msg = LocalizationManager.Get("QUEUE_ERROR") + errMsg;
                                    return false;
                                }
                                else
                                {
                                    LogManger.log.Error("QUEUE_ERROR:{0}",errMsg);
                                    msg = LocalizationManager.Get("QUEUE_ERROR");
                                    return false;
                                }
                            }
                            // A failure without error text returns true but leaves queue null, so
                            // OnTakeTicket rejects it with an empty message.
                            return true;
                        }
                        // second holds the ticket: queue is the ticket number, iD the record id
                        // used for the QR code, and remark the per-person wait that OnTakeTicket
                        // multiplies by the waiting count.
                        var second = json["second"];
                        if (second != null)
                        {
                            var ticketJson = second as Newtonsoft.Json.Linq.JObject;
                            queue = ticketJson["queue"].ToString();
                            id = ticketJson["iD"].ToString();
                            var waitTimeText = ticketJson["remark"].ToString();
                            if (!string.IsNullOrEmpty(waitTimeText))
                            {
                                // remark is parsed as a double and truncated, so a value of 90.7
                                // becomes 90.
                                waittime = (int)double.Parse(waitTimeText);
                            }
                            // A success response without a ticket number still counts as failure.
                            if (string.IsNullOrWhiteSpace(queue))
                            {
                                msg = LocalizationManager.Get("QUEUE_ERROR");
                                return false;
                            }
                            ret = true;
                        }

                        // Waiting count ahead of this ticket; a non-numeric value leaves it at 0.
                        var third = json["third"];
                        if (third != null)
                        {
                            int.TryParse(third.ToString(), out waitingPersion);
                        }

                        // fourth lists the window numbers that serve this ticket, separated by
                        // commas; a second request fetches all windows so winname keeps only
                        // numbers the server knows.
                        var fourth = json["fourth"];
                        if (fourth != null)
                        {
                            waitingWindow = fourth.ToString();
                            //Update window name
                            string urlWindows = $"{dataUrl}sw.aspx?responderId=queuewin&action=findall";
                            var responseWindowStr = client.Get(urlWindows, Timeout: 10000);
                            if (!string.IsNullOrEmpty(responseWindowStr))
                            {
                                var jsonWindows = Newtonsoft.Json.Linq.JObject.Parse(responseWindowStr);
                                if (jsonWindows["first"].ToString() == bool.TrueString)
                                {
                                    var windows = jsonWindows["second"] as Newtonsoft.Json.Linq.JArray;
                                    // Matches follow the order of the server's window list rather
                                    // than the ticket's list: server windows 1 to 5 and a ticket
                                    // list of 5,3 give 3,5 followed by a comma.
                                    var waitingWindows = waitingWindow.Split(new char[] { ',' });
                                    var windowsNames = new StringBuilder();
                                    // Each server window is appended at most once, because the
                                    // inner loop breaks on its first match.
                                    foreach (var winJson in windows)
                                    {
                                        string win_no = winJson["winNumber"].ToString();
                                        foreach (var win in waitingWindows)
                                        {
                                            if (win == win_no)
                                            {
                                                windowsNames.AppendFormat("{0},", win_no);
                                                break;
                                            }
                                        }
                                    }
                                    if (windowsNames.Length > 0)
                                    {
                                        // The trailing comma is overwritten with a NUL character
                                        // rather than removed, so the string keeps its length.
                                        windowsNames[windowsNames.Length - 1] = '\0';
                                    }
                                    winname = windowsNames.ToString();
                                }
                            }
                        }
                    }
                    // Reached for any non-empty response that took none of the failure returns
                    // above.
                    return true;
                }
                // An empty response body is reported as a network problem.
                msg = LocalizationManager.Get("Networkanomaly!");
                return false;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                msg = LocalizationManager.Get("Communicationerror");
                LogManger.log.Error(ex);
                return false;
            }
            catch (System.Net.WebException ex)
            {
                msg = LocalizationManager.Get("Networkanomaly");
                LogManger.log.Error(dataUrl);
                LogManger.log.Error(ex);
                return false;
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                msg = LocalizationManager.Get("threadabort");
                LogManger.log.Error(ex);
                return false;
            }
            catch (Exception ex)
            {
                msg = LocalizationManager.Get("QUEUE_ERROR");
                LogManger.log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Swaps the button background between the two images registered in Prepare; any other
        /// state string leaves the background unchanged.
        /// </summary>
        private void SetBackground(string state)
        {
            if (state == STATE_UP)
            {
                this.Background = new ImageBrush(BitmapPool.GetBitmap(mUpImageSrc));
            }
            else if (state == STATE_DOWN)
            {
                this.Background = new ImageBrush(BitmapPool.GetBitmap(mDownImageSrc));
            }
        }

        /// <summary>
        /// Actions routed through DoAction are accepted without doing anything; ticket requests
        /// arrive through OnAction instead.
        /// </summary>
        public override bool DoAction(ActionData action)
        {
            return true;
        }

        /// <summary>
        /// Action-string entry point: click takes a ticket, while down and up only change the
        /// background. Unlike the mouse handler it does not check the play state, and it refuses a
        /// click while any button's ticket is in progress.
        /// </summary>
        public bool OnAction(string eventString)
        {
            try
            {
                LogManger.log.Info("--------------(DateTime.Now - _lastTakeTicketTime).TotalMilliseconds:{0}", (DateTime.Now - _lastTakeTicketTime).TotalMilliseconds);
                LogManger.log.Info("--------------this.takeTicketInterval:{0}", this.takeTicketInterval);
                // The throttle is checked before the event string, so a down or up event arriving
                // within the interval also shows the too-fast prompt and returns false.
                if ((DateTime.Now - this._lastTakeTicketTime).TotalMilliseconds < this.takeTicketInterval)
                {
                    this.ShowPrompt(LocalizationManager.Get("NUMBER_FAST"), false, 2.0);
                    return false;
                }
                bool ret = true;
                // A click arriving while _isActionComplate is false falls through every branch and
                // returns true without doing anything.
                if (eventString == "click" && _isActionComplate)
                {
                    _isActionComplate = false;
                    this.complateTimer.IsEnabled = false;

                    // The throttle timestamp is set before any input or checks, so a refused or
                    // cancelled attempt still starts the throttle interval.
                    _lastTakeTicketTime = DateTime.Now;

                    string idCardNo = "";
                    string cardName = "";
                    string phoneNum = "";
                    bool isphone = false, isidCard = false, identityCardValidation = false, iccardvalidation = false;
                    bool.TryParse(mData["isphone"], out isphone);
                    bool.TryParse(mData["isidCard"], out isidCard);
                    bool.TryParse(mData["identityCardValidation"], out identityCardValidation);
                    bool.TryParse(mData["iccardvalidation"], out iccardvalidation);
                    int limitNumber;
                    int.TryParse(mData["limitNumber"], out limitNumber);
                    // Input handling below matches ClickEventHandler: card validation first, then
                    // typed ID or phone, then IC card.
                    if (!isidCard)
                    {
                        _lastTakeTicketTime = DateTime.Now;
                    }
                    var curTime = DateTime.Now;
                    if (!InTimeLimit(curTime, TimeLimits))
                    {
                        ShowPrompt(LocalizationManager.Get("CANNOTBETAKEN"), false, 2.0);
                        _isActionComplate = true;
                        this.complateTimer.IsEnabled = true;
                        SetBackground(STATE_UP);
                        return false;
                    }
                    if (identityCardValidation)
                    {
                        if (!this.ValidIDCard(isidCard, out idCardNo, out cardName, out phoneNum, true, isphone, false))
                        {
                            _isActionComplate = true;
                            this.complateTimer.IsEnabled = true;
                            this.SetBackground(STATE_UP);
                            return false;
                        }
                        _lastTakeTicketTime = DateTime.Now;
                    }
                    else if (isidCard || isphone)
                    {
                        if (!this.InputNumbers(isidCard, isphone, out idCardNo, out phoneNum))
                        {
                            _isActionComplate = true;
                            this.complateTimer.IsEnabled = true;
                            this.SetBackground(STATE_UP);
                            return false;
                        }
                    }
                    else if (iccardvalidation)
                    {
                        int.TryParse(mData["limitICNumber"], out limitNumber);
                        ReadICCardWindow window = new ReadICCardWindow();
                        window.ShowDialog();
                        idCardNo = ReadICCardWindow.ICCardNumber;
                        window.Close();
                    }

                    // Builds a notice for each required field left empty; the request is still
                    // sent with the empty values.
                    StringBuilder builder = new StringBuilder();
                    if (isidCard && string.IsNullOrEmpty(idCardNo))
                    {
                        string msg = string.Format("{0} {1} ", LocalizationManager.Get("idcardnum"), LocalizationManager.Get("isempty"));
                        builder.AppendLine(msg);
                    }
                    if (isphone && string.IsNullOrEmpty(phoneNum))
                    {
                        string msg = string.Format("{0} {1} ", LocalizationManager.Get("phonenum"), LocalizationManager.Get("isempty"));
                        builder.AppendLine(msg);
                    }
                    if (builder.Length > 0)
                    {
                        ShowPrompt(builder.ToString(), true, 2.0);
                    }
                    // Replaces any empty-field notice from above, because ShowWaiting closes the
                    // previous prompt window.
                    this.ShowWaiting(LocalizationManager.Get("LOOKATTHENUMBER"));
                    ret = OnTakeTicket(idCardNo, phoneNum, cardName, limitNumber);
                    // Hiding is posted to the dispatcher, so it runs after the print callbacks
                    // that OnTakeTicket has already queued.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        this.HidePromptWindow();
                    }));
                    _isActionComplate = true;
                    this.complateTimer.IsEnabled = true;
                }
                else if (eventString == STATE_DOWN)
                {
                    // Down and up events only change the image; they do not touch the progress
                    // flag or the timer.
                    this.SetBackground(STATE_DOWN);
                }
                else if (eventString == STATE_UP)
                {
                    this.SetBackground(STATE_UP);
                }
                return ret;
            }
            catch (System.Exception ex)
            {
                LogManger.log.Error(ex);
                this.ShowPrompt(LocalizationManager.Get("QUEUE_ERROR"), false, 2.0);
                _isActionComplate = true;
                this.complateTimer.IsEnabled = true;
                this.HidePromptWindow();
                return false;
            }
        }
        /// <summary>
        /// Plays a sound file synchronously and does nothing when the path is empty or the file
        /// does not exist.
        /// </summary>
        private static void Play_MusicFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            if (!File.Exists(file))
            {
                return;
            }

            // Without SND_ASYNC the call blocks until the sound ends.
            PlaySound(file, 0, SND_SYSTEM | SND_FILENAME); //播放声音
        }

        /// <summary>
        /// Full ticket sequence, returning true once a ticket was obtained and printing was queued.
        /// It probes the printer status on a worker task, requests the ticket on another, fetches
        /// the QR path if wecharturl is set, and posts the count update and the print job to the
        /// dispatcher. The caller's thread waits for each task, and printing completes after this
        /// method returns, so print errors do not change the result.
        /// </summary>
        private bool OnTakeTicket(string idCardNo, string phonenum, string cardName, int limitNumber)
        {
            int waitingPersion = 0;
            int waittime = 0;
            string waitingWindow = "";
            string winname = null;

            IPrinter printer = null;
            string msg = "";

            try
            {
                LogManger.log.Info("开始读取打印配置");
                // A specific config file in the base directory selects one printer class with no
                // status probe, leaving msg empty.
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintConfig_GP80180.cfg")))
                {
                    LogManger.log.Info("读取GP80180成功");
                    printer = new IxneNor.GainschaPrinter();
                }
                else
                {
                    int status = -1;
                    string printType = string.Empty;
                    // The PrintType app setting, lower-cased, chooses the printer; an empty or
                    // unknown value leaves printer null and msg empty, so the status checks below
                    // pass.
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["PrintType"]))
                    {
                        printType = ConfigurationManager.AppSettings["PrintType"].ToLower();
                    }
                    LogManger.log.Info("打印机类型为 {0}", printType);
                    switch (printType)
                    {
                        case "txprinter":
                            {
                                // Each probe creates the printer, opens it, reads its status,
                                // closes it again and turns the status into a message key; the
                                // same instance is reopened later for printing.
                                var task = Task.Factory.StartNew(new Action(() =>
                                {
                                    printer = new TxPrinter();
                                    printer.InitPrinter();
                                    status = printer.GetPrinterStatus();
                                    printer.ClosePrinter();
                                    msg = QueuePrintConfig.GetErrorMsg<TxPrinter>(status);
                                }));
                                // Waiting here makes the probe finish before msg is checked below.
                                Task.WaitAll(new Task[] { task });
                            }
                            break;

                        case "mt532printer":
                            {
                                var task = Task.Factory.StartNew
                                 (new Action(() =>
                                 {
                                     printer = new MT532Printer();
                                     printer.InitPrinter();
                                     status = printer.GetPrinterStatus();
                                     printer.ClosePrinter();

                                     msg = QueuePrintConfig.GetErrorMsg<MT532Printer>(status);
                                 }));
                                Task.WaitAll(new Task[] { task });
                            }
                            break;

                        case "msprinter":
                            {
                                var task = Task.Factory.StartNew
                                 (new Action(() =>
                                 {
                                     printer = new MsPrinter();
                                     printer.InitPrinter();
                                     status = printer.GetPrinterStatus();
                                     LogManger.log.Info("打印机status:" + status.ToString());
                                     printer.ClosePrinter();
                                     msg = QueuePrintConfig.GetErrorMsg<MsPrinter>(status);
                                 }));
                                Task.WaitAll(new Task[] { task });
                            }
                            break;

                        case "wjprinter":
                            {
                                var task = Task.Factory.StartNew(new Action
                                    (() =>
                                    {
                                        printer = new WJPrinter();
                                        printer.InitPrinter();
                                        status = printer.GetPrinterStatus();
                                        printer.ClosePrinter();
                                        msg = QueuePrintConfig.GetErrorMsg<WJPrinter>(status);
                                        LogManger.log.Info("打印机状态 {0}： {1}", status, msg);
                                    }));
                                Task.WaitAll(new Task[] { task });
                            }
                            break;

                        case "cb532printer":
                            {
                                var task = Task.Factory.StartNew
                                    (new Action(() =>
                                    {
                                        printer = new CB532Printer();
                                        printer.InitPrinter();
                                        status = printer.GetPrinterStatus();
                                        printer.ClosePrinter();

                                        msg = QueuePrintConfig.GetErrorMsg<CB532Printer>(status);
                                    }));
                                Task.WaitAll(new Task[] { task });
                            }
                            break;

                        case "p202":
                            Task.Factory.StartNew
                                (new Action(() =>
                                {
                                    printer = new P202Printer();
                                    printer.InitPrinter();
                                    status = printer.GetPrinterStatus();
                                    printer.ClosePrinter();
                                    msg = P202Printer.GetStatusMessage(status);
                                })).Wait();
                            break;

                        // Unknown printer types skip the status probe entirely.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
                this.ShowPrompt(LocalizationManager.Get("PrinterError"), false, 2.0);
                return false;
            }
            // Paper-out plays the alert sound and returns false without a prompt.
            if (msg == QueuePrintConfig.EErrorType.STAT_PAPEROUT.ToString())
            {
                Play_MusicFile(Path.Combine(MusicFolder, "打印机缺纸.wav"));
                return false;
            }
            else if (msg != "")
            {
                // Any other message except the no-error status is used as a localization key for
                // the prompt, and no ticket is requested.
                if (msg != QueuePrintConfig.EErrorType.STAT_NOERROR.ToString())
                {
                    this.ShowPrompt(LocalizationManager.Get(msg), false, 2.0);
                    return false;
                }
            }

            string queue = "";
            string ewmpath = "";
            string id = "";
            bool result = false;
            LogManger.log.Info("开始取号");
            // The ticket request runs on a worker task but is awaited immediately; TakeTicket
            // assigns the captured locals through its out parameters.
            Task takeTicketTask = Task.Factory.StartNew(()=>
            {
                LogManger.log.Info("11111111111111111");
                result = TakeTicket(idCardNo, phonenum, cardName, limitNumber, out waitingPersion, out waitingWindow, out winname, out queue, out msg, out id, out waittime);
            });
            Task.WaitAll(new Task[] { takeTicketTask });

            // Both a false result and a missing ticket number show TakeTicket's message, which may
            // be empty.
            if (!result || string.IsNullOrWhiteSpace(queue))
            {
                LogManger.log.Info("--------------queue is null");
                this.ShowPrompt(msg, false, 2.0);
                return false;
            }

            // GetPrintConfig can throw here when no template exists; that exception reaches the
            // caller's catch.
            if (string.IsNullOrWhiteSpace(config))
            {
                config = GetPrintConfig();
            }
            LogManger.log.Info("--------------queue : {0}", queue);
            // The QR request sends the record id and ticket number joined by a vertical bar.
            if (!string.IsNullOrEmpty(this.wecharturl))
            {
                Task qrCodeTask = Task.Factory.StartNew(() =>
               {
                   ewmpath = GetEwmPath(id + "|" + queue);

               });
                Task.WaitAll(new Task[] { qrCodeTask });
            }

            // The count comes from the ticket response, so the display updates at once instead of
            // waiting for the next timer tick.
            if (showWaiting)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        // Negative counts are skipped and the previous text is kept.
                        if (waitingPersion >= 0)
                        {
                            waitTextBlock.Text = $"{LocalizationManager.Get("QUEUE_WAITING")}:{waitingPersion}";
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManger.log.Error(ex);
                    }
                }));
            }

            // Without a template the ticket has already been issued by the server, but nothing is
            // printed and false is returned.
            if (string.IsNullOrEmpty(config))
            {
                this.ShowPrompt(LocalizationManager.Get("TEMPLATEFOUND"), true, 3.0);
                return false;
            }
            else
            {
                // Printing is queued on the dispatcher, so it runs after this method and its
                // caller have finished on the UI thread.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        // Estimated wait in seconds: a per-person wait of 90 with 5 people ahead
                        // gives 450.
                        int times = waittime * waitingPersion;
                        string timesStr = null;
                        // Up to 60 seconds uses the fixed under-a-minute text; the three ranges do
                        // not overlap, so exactly one text is chosen.
                        if (times <= 60)
                        {
                            timesStr = "小于 1 分钟";
                        }
                        if (times > 60 && times <= 3600)
                        {
                            // Minutes are rounded up: 450 seconds is 7.5 minutes and prints as 8.
                            double m = times / 60.0;
                            timesStr = $"{Math.Ceiling(m).ToString("#")} 分钟";
                        }
                        if (times > 3600)
                        {
                            // Above one hour the TimeSpan is printed as hours and minutes: 5400
                            // seconds gives 1 and 30.
                            timesStr = TimeSpan.FromSeconds(times).ToString("h\\ \\时\\ m\\ \\分");
                        }
                        LogManger.log.Info("--------------start print : {0} .. {1}", queue, ewmpath);
                        // The printer was closed after the status probe, so it must be opened
                        // again before printing.
                        if (!printer.InitPrinter())
                        {
                            this.ShowPrompt(LocalizationManager.Get("STAT_INITERROR"), false, 3.0);
                            return;
                        }

                        LogManger.log.Info("--------------000000000000000000000000000000000000000");

                        printer.PrintSample(queue, serverTypeName.Replace("\\n", ""), waitingPersion, waitingWindow, winname, idCardNo, cardName, config, ewmpath, timesStr);
                        LogManger.log.Info("--------------11111111111111111111111 : {0},{1},{2}", serverTypeName, waitingPersion, waitingWindow);
                        printer.ClosePrinter();
                        LogManger.log.Info("--------------end print : {0}", queue);
                    }
                    catch (Exception ex)
                    {
                        LogManger.log.Error("print error:{0}", ex.ToString());
                        this.ShowPrompt(LocalizationManager.Get("PRINTERROR"), false, 3.0);
                    }
                }));



            }
            // True means a ticket was obtained and printing was queued, not that printing
            // succeeded.
            return true;
        }

        /// <summary>
        /// Asks the service at wecharturl for a QR code for the given ticket key and returns the
        /// image address, built from the base address and the JSON field third, or an empty string
        /// on any failure.
        /// </summary>
        public string GetEwmPath(string id)
        {
            try
            {
                string path = "";

                string dataUrl = this.wecharturl;
                if (!dataUrl.Trim().EndsWith("/"))
                {
                    dataUrl += "/";
                }
                // The id argument is the record id and ticket number joined by a vertical bar; it
                // is inserted without URL encoding.
                string url = $"{dataUrl}sw.aspx?responderId=QueueWxResponder&action=GetQrCodeTicket&queueId={id}";
                LogManger.log.Info(url);
                HttpClient client = new HttpClient();
                var responseStr = client.Get(url, Timeout: 10000);
                LogManger.log.Info("生成二维码返回值:"+responseStr);
                if (!string.IsNullOrEmpty(responseStr))
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject(responseStr) as Newtonsoft.Json.Linq.JObject;
                    {
                        var tokenJson = json["second"];
                        if (tokenJson != null)
                        {
                            var token = tokenJson.ToString(); //token               
                        }

                        // The returned path is relative and is joined to the base address, which
                        // has a trailing slash.
                        var pathJson = json["third"];
                        if (pathJson != null)
                        {
                            path = dataUrl + pathJson.ToString();
                        }
                    }
                }


                return path;
            }
            catch (System.Threading.ThreadAbortException)
            {
                return "";
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
                return "";
            }
        }

        /// <summary>
        /// Shows the modal number-entry window; on confirmation both out values come from the
        /// window, otherwise both are null and false is returned.
        /// </summary>
        private bool InputNumbers(bool isidcard, bool isphone, out string idcard, out string phone)
        {
            InputWindow win = new InputWindow(isidcard, isphone, false);
            win.ShowDialog();
            // DialogResult is read as a non-null bool after ShowDialog returns.
            if (win.DialogResult.Value)
            {
                idcard = win.IDCardNumber;
                phone = win.PhoneNumber;
                return true;
            }
            idcard = null;
            phone = null;
            return false;
        }

        /// <summary>
        /// Collects identity data through the modal card-reader window. Returns true when either a
        /// typed ID number or card data with a non-blank ID was obtained; the name is only filled
        /// from card data, and a typed number leaves it empty.
        /// </summary>
        private bool ValidIDCard(bool inputidcard, out string idCardNo, out string CardName, out string phoneNum, bool vidcard = true, bool vphone = false, bool vface = false)
        {
            idCardNo = "";
            CardName = "";
            phoneNum = null;
            try
            {
                // Owning the dialog by this button's window keeps it in front of the kiosk window.
                ReadCardWindow win = new ReadCardWindow(inputidcard, vidcard, vphone, vface, 1);
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                if (!win.DialogResult.Value)
                {
                    return false;
                }
                // The phone number is taken whenever the dialog is confirmed, even if no ID is
                // found afterwards.
                phoneNum = win.PhoneNumber;
                // A typed ID number takes priority over any card data.
                if (!string.IsNullOrEmpty(win.IDCardNumber))
                {
                    idCardNo = win.IDCardNumber;
                    return true;
                }

                // The card data type depends on the CardType app setting: NY and HS each select
                // their reader's structure, and any other value uses PERSONINFOW; the cast throws
                // if the setting and the reader disagree.
                if (win.ReadCardData != null)
                {
                    var cardtype = ConfigurationManager.AppSettings["CardType"];
                    if (cardtype == "NY")
                    {
                        NYCardReader.SynjonesCardReader.IDCardData data = (NYCardReader.SynjonesCardReader.IDCardData)win.ReadCardData;
                        if (!data.Equals(null) && !string.IsNullOrWhiteSpace(data.IDCardNo))
                        {
                            idCardNo = data.IDCardNo;
                            CardName = data.Name;
                            return true;
                        }
                        else
                        {
                            ShowPrompt("读取身份证信息错误", true, 5.0);
                        }
                    }
                    else if (cardtype == "HS")
                    {
                        HSCardReader.SdtapiCardReader.IDCardData data = (HSCardReader.SdtapiCardReader.IDCardData)win.ReadCardData;
                        if (!data.Equals(null) && !string.IsNullOrWhiteSpace(data.IDCardNo))
                        {
                            idCardNo = data.IDCardNo;
                            CardName = data.Name;
                            return true;
                        }
                        else
                        {
                            ShowPrompt("读取身份证信息错误", true, 5.0);
                        }

                    }
                    else
                    {
                        // Default reader structure, whose fields are cardId and name.
                        PERSONINFOW data = (PERSONINFOW)win.ReadCardData;
                        if (!data.Equals(null) && !string.IsNullOrWhiteSpace(data.cardId))
                        {
                            idCardNo = data.cardId;
                            CardName = data.name;
                            return true;
                        }
                        else
                        {
                            ShowPrompt("读取身份证信息错误", true, 5.0);
                        }
                    }
                }
                else
                {
                    // With no card data the prompt is shown only when typed input was not allowed.
                    if (!inputidcard)
                    {
                        ShowPrompt("未能读取身份证信息", true, 5.0);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManger.log.Error(LocalizationManager.Get("CARDABNORMAL"));
                LogManger.log.Error(ex);

            }
            // Every path that did not return true ends here, including exceptions, which are only
            // logged.
            return false;
        }

        /// <summary>
        /// Returns the print template for serverTypeID, first from the QueuePrintConfig cache and
        /// otherwise from the server, caching only templates explicitly bound to the type.
        /// </summary>
        private string GetPrintConfig()
        {
            // A cache hit skips the network request.
            string result = QueuePrintConfig.GetConfig(serverTypeID);
            if (string.IsNullOrWhiteSpace(result))
            {
                // This request always uses the data provider's server and web port, even when a
                // url setting is configured.
                string dataUrl = $"http://{element.DataProvider.ServerIP}:{element.DataProvider.WebPort}/";
                HttpClient client = new HttpClient();
                string url = $"{dataUrl}sw.aspx?responderId=queueprintconfig&action=getconfig&typeId={serverTypeID}";
                LogManger.log.Debug("serverTypeId={0};serverTypeName={1};获取打印配置 URL:{2}", serverTypeID, serverTypeName, url);
                var responseStr = client.Get(url, Timeout: 10000);
                ResponseModel response = JsonHelper.DeserializeObject<ResponseModel>(responseStr);
                if (response == null)
                {
                    return "";
                }
                bool success = false;
                bool.TryParse(response.First.ToString(), out success);
                // A bound template is cached, so later calls for the same type skip the request.
                if (success)
                {
                    result = response.Second.ToString();
                    QueuePrintConfig.AddConfig(serverTypeID, result);
                }
                else
                {
                    // Without a bound template the server may return a default one; it is used but
                    // not cached, so each call asks again.
                    if (response.Second != null)
                    {
                        result = response.Second.ToString();
                        LogManger.log.Debug("没有绑定模版，使用默认模版;serverTypeId={0};serverTypeName={1}", serverTypeID, serverTypeName);
                    }
                    else
                    {
                        LogManger.log.Error("没有找到可用的小票打印模版;serverTypeId={0};serverTypeName={1}", serverTypeID, serverTypeName);
                        // No template at all throws; InitButton's background task swallows this
                        // into the task, while OnTakeTicket passes it to its caller.
                        throw new Exception(LocalizationManager.Get("TEMPLATEFOUND"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when time lies within any window, both ends inclusive; an empty list yields false.
        /// </summary>
        private bool InTimeLimit(DateTime time, List<TimeLimit> timeLimits)
        {
            foreach (var limit in timeLimits)
            {
                if (time >= limit.StartTime && time <= limit.EndTime)
                {
                    return true;
                }
            }
            // Also reached when every window failed to parse, since DateTime.MinValue bounds never
            // contain the current time.
            return false;
        }
    }
}
