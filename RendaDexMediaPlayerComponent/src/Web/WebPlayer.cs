/*
 * Shows a rotating list of web pages in an embedded Chromium browser, each for its own len
 * seconds. Prepare creates the browser and status list and sets the process error mode, and Play
 * shows the page at index through ShowWeb. A DispatcherTimer then fires once the page's duration
 * ends: timer_Tick logs the finished page, advances index and calls ShowWeb for the next one,
 * until element.OnComplate reports the round done. Pausing only makes ticks return early; Stop and
 * Release reset index and release the browser. The static constructor loads and initialises
 * Chromium once for all instances.
 */
using CefSharp;
using System;
using System.ComponentModel;
using System.IO;
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Component.Web;
using System.Windows;
using System.Runtime.InteropServices;

namespace RendaDex.Media.PlayerComponent.Web
{
    [Description("web")]
    public class WebPlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// 当前已显示的 URL
        /// </summary>
        private string CurrentURL = "";

        /// <summary>
        /// 当前播放位置
        /// </summary>
        private int index;

        /// <summary>
        /// Ticks on the UI thread. ShowWeb sets the interval per page, so each tick marks the end
        /// of one page's display time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        private ElementStatus CurrentStatus;
        private Model.ProgramData.ElementData data;

        private string CurrentPlayItem;

        private CefSharpWebBrowser browser = null;
        /// <summary>
        /// While true, timer ticks return without advancing, so the current page stays on screen
        /// until Play clears this flag.
        /// </summary>
        private bool IsPause = false;

        public WebPlayer()
        {
            this.timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += this.timer_Tick;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Flag values for the Win32 SetErrorMode call. SEM_FAILCRITICALERRORS stops the system
        /// from showing critical-error message boxes for this process.
        /// </summary>
        [System.Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }
        /// <summary>
        /// The mode in force before Prepare changed it, as returned by SetErrorMode.
        /// </summary>
        private ErrorModes originMode;

        [DllImport("kernel32.dll")]
        private static extern ErrorModes SetErrorMode(ErrorModes uMode);

        /// <summary>
        /// Falls back to 60, the same default duration in seconds that ShowWeb uses.
        /// </summary>
        public int IntParse(string s) {
            try
            {
                return int.Parse(s);
            }
            catch {
                return 60;
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (IsPause)
            {
                return;
            }
            // The item that has just finished showing; its URL is logged with its len converted to
            // milliseconds.
            int Index = index % data.Items.Count;
            var Current = data.Items[Index];
            CurrentPlayItem = Current["id"];

            int len = IntParse(Current["len"]);
            string Url = Current["url"];

            PlayerLog.Statistic_WriteLog(cfg.LogSize, "web", element.DataProvider.ProgramID, Url, len * 1000);
            index++;
            // Example with 2 items: after item 1, index wraps to 0 and OnComplate runs. Item 0 is
            // shown again only if OnComplate returns false.
            index %= element.ElementData.Items.Count;
            //完成本次轮循
            bool completed = false;
            if (index == 0) completed = element.OnComplate();
            if (!completed && (data.Items.Count >= 1)) ShowWeb();
        }

        private void ShowWeb()
        {
            try
            {
                if (null == data) return;
                if (0 >= data.Items.Count) return;

                // The timer is stopped while the next page is set up, then restarted at the end
                // even when the URL is empty.
                timer.Stop();

                var Current = data.Items[index];
                CurrentPlayItem = Current["id"];
                foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
                {
                    if (itemStatus.ID == CurrentPlayItem)
                        itemStatus.Status = BaseElementView.StatusValue.PLAYING;
                    else
                        itemStatus.Status = BaseElementView.StatusValue.WAITING;
                }

                string Src = Current["url"];
                string OriginSrc = Src;// 正常的 URL

                // A missing or non-numeric len means 60 seconds; a len of 30 gives a 30000 ms
                // interval.
                int len = 60;
                if (!int.TryParse(Current["len"], out len))
                {
                    len = 60;
                }
                timer.Interval = TimeSpan.FromMilliseconds(len * 1000 > Int32.MaxValue ? Int32.MaxValue : len * 1000);

                if (!string.IsNullOrEmpty(Src))
                {
                    // Backslashes become slashes, and the @deviceId token is replaced with this
                    // device's ID. A path starting with / is then prefixed with the provider's
                    // FilePrefix.
                    Src = Src.Replace("\\", "/");
                    Src = Src.Replace("@deviceId", element.DataProvider.DeviceID);
                    if (Src.StartsWith("/"))
                        Src = element.DataProvider.FilePrefix + Src;

                    bool IsShowBar = false;
                    double Scale = 100;
                    try
                    {
                        // The defaults are 100 per cent zoom and a visible scroll bar. If parsing
                        // fails partway, any value parsed before the failure is kept.
                        Scale = double.Parse((element.ElementData["scale"] ?? "100"));
                        IsShowBar = bool.Parse((element.ElementData["isScrollBar"] ?? bool.TrueString));
                    }catch{}

                    // The browser is initialised on first use rather than in Prepare.
                    if (!browser.IsBrowserInitialized)
                    {
                        browser.InitializeBrowser();
                    }
                    //设置缩放
                    browser.Zoom = Scale / 100;
                    //设置是否显示滚动条
                    browser.IsScrollBarEnable = IsShowBar;
                    browser.Go(Src, cfg.IsClearIECache);
                    // CurrentURL holds the substituted URL, while the log below records the URL as
                    // configured.
                    CurrentURL = Src;

                    //记录日志
                    PlayerLog.Statistic_WriteLog(cfg.LogSize, "web", element.DataProvider.ProgramID, OriginSrc, len * 1000);
                }
                timer.Start();
            }
            catch (Exception e)
            {
                // Any exception raised before timer.Start leaves the timer stopped; the error is
                // only logged.
                NTrace.LogAppError("Player", e);
            }
        }


        public override void Prepare()
        {
            // A browser is created on each Prepare with the configured core and added as this
            // view's child.
            this.browser = new CefSharpWebBrowser(cfg.Core);
            this.Children.Add(browser);

            data = element.ElementData;
            CurrentStatus = ElementStatus.Create_web(data);
            // The view stays hidden until Play makes it visible.
            Visibility = Visibility.Hidden;

            // SetErrorMode returns the previous mode, which Stop uses to decide whether to restore
            // the default.
            originMode = SetErrorMode(ErrorModes.SEM_FAILCRITICALERRORS);
        }

        /// <summary>
        /// Runs once per AppDomain before the first WebPlayer is used. It resolves the cef folder
        /// under the application base directory, loads libcef.dll from that folder, then
        /// initialises Chromium.
        /// </summary>
        static WebPlayer()
        {
            var cefFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cef");
            lib = Path.Combine(cefFolder, "libcef.dll");
            browserSubprocessPath = Path.Combine(cefFolder, "CefSharp.BrowserSubprocess.exe");
            locales = Path.Combine(cefFolder, "locales\\");
            res = cefFolder;
            new CefLibraryHandle(lib);

            InitializeCef();
        }

        private static string lib;
        private static string browserSubprocessPath;
        private static string locales;
        private static string res;

        private static void InitializeCef()
        {
            // ShutdownOnExit lets CefSharp shut Chromium down when the process exits.
            CefSharpSettings.ShutdownOnExit = true;
            var settings = new CefSharp.WinForms.CefSettings();
            settings.BrowserSubprocessPath = browserSubprocessPath;
            settings.LocalesDirPath = locales;
            settings.ResourcesDirPath = res;

            settings.Locale = "zh-CN";
            settings.CachePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache");
            // Chromium is told to connect without a proxy server.
            settings.CefCommandLineArgs.Add("no-proxy-server", "1");
            // The second argument, false, skips CefSharp's dependency check.
            Cef.Initialize(settings, false, null);
            Cef.EnableHighDPISupport();
        }

        public override void Play()
        {
            if (null == data || null == data.Items || 0 == data.Items.Count)
            {
                Dispatcher.BeginInvoke(new Action(() => element.EmptyComplate()));
                return;
            }

            if (CurrentState == PlayState.PLAYING) return;

            // Resuming clears IsPause. ShowWeb then reloads the page at the current index and
            // restarts its full duration.
            if (CurrentState == PlayState.PAUSED)
            {
                IsPause = false;
            }
            Visibility = Visibility.Visible;
            ShowWeb();
            base.Play();
        }

        public override void Pause()
        {
            if (IsPause)
            {
                return;
            }
            // The timer keeps running; ticks are ignored while IsPause is set.
            CurrentState = PlayState.PAUSED;
            IsPause = true;
            base.Pause();
        }

        /// <summary>
        ///停止播放
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            timer.Stop();
            CurrentState = PlayState.STOPED;
            IsPause = false;
            index = 0;
            if (this.browser != null) {
                this.browser.Release();
            }
            // The default mode is restored only when it was the mode in force before Prepare.
            if (this.originMode == 0) {
                SetErrorMode(ErrorModes.SYSTEM_DEFAULT);
            }
        }

        /// <summary>
        ///释放资源并从系统中移除
        /// </summary>
        public override void Release()
        {
            // Stop already releases the browser; after it, Release sets the state to NONE and
            // calls browser.Release again.
            Stop();
            CurrentState = PlayState.NONE;
            IsPause = false;
            if (this.browser != null)
            {
                this.browser.Release();
            }
            base.Release();
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }

        public void ReturnHomeURL()
        {

            if (string.IsNullOrEmpty(CurrentURL))
            {
                return;
            }

            if (this.browser == null)
            {
                return;
            }

            // Nothing happens after an error or stop, when no page has been shown yet, or when
            // there is no browser.
            if (CurrentState == PlayState.ERROR || CurrentState == PlayState.STOPED)
            {
                return;
            }
            this.browser.Go(CurrentURL, false);
        }
    }
}
