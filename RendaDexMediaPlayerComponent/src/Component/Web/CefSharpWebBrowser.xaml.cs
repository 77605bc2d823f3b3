/*
 * Hosts a web page in a WPF control through a WindowsFormsHost, using either the Windows Forms
 * WebBrowser or a CefSharp ChromiumWebBrowser, as Core selects. InitializeBrowser tears down any
 * previous engine and builds the chosen one. Go then loads a URL into it, and Release or Dispose
 * tear it down again. Zoom and IsScrollBarEnable are stored here and pushed into each page after
 * it loads: IE gets an inline body style, and Chromium gets an injected style element plus a zoom
 * level. Context menus are emptied, and new-window requests become navigation in the same view
 * (for Chromium only when EnablePopupWindow is set).
 */
using CefSharp;
using CefSharp.WinForms;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Component.Web.IHandlers;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
namespace RendaDex.Media.PlayerComponent.Component.Web
{
    /// <summary>
    /// Interaction logic for CefSharpWebBrowser.xaml
    /// </summary>
    public partial class CefSharpWebBrowser : UserControl, IDisposable
    {
        /// <summary>
        /// Used both as Chromium's first address and as the script URL for injected JavaScript.
        /// </summary>
        private const string about = "about:blank";
        private static string HomeURL = "www.baidu.com";
        /// <summary>
        /// Chromium zoom levels are steps of a factor of 1.2, and ZoomLevel converts a plain factor
        /// into that scale.
        /// </summary>
        private static readonly double scalebase = 1.2;

        //playerhome
        string m_PlayerHome = HomeURL;

        public string Home
        {
            get { return m_PlayerHome; }
            set { m_PlayerHome = value; }
        }
         
        double _zoom;

        public double Zoom
        {
            get
            {
                return _zoom;
            }
            set
            {
                _zoom = value;
            }
        }

        public double ZoomLevel
        {
            get
            {
                // Log base 1.2 of the factor. Zoom 1 gives level 0, 1.2 gives 1, and 1.44 gives 2.
                return Math.Log(_zoom, scalebase);
            }
        }

        public bool IsScrollBarEnable
        {
            get
            {
                return isScrollbar;
            }
            set
            {
                // The IE engine takes the value at once. Chromium picks it up on its next
                // FrameLoadEnd or SetScrollBarEnable call.
                isScrollbar = value;
                if(IE != null)
                {
                    IE.ScrollBarsEnabled = isScrollbar;
                }
            }
        }
        
        #region Browser       
        
        /// <summary>
        /// Set only by the engine constructor. It decides which branch every engine-specific method
        /// takes.
        /// </summary>
        internal BrowserCore Core { get; private set; }

        public bool IsBrowserInitialized
        {
            get { return isBrowserInitialized; }
        }

        bool isBrowserInitialized = false;
        System.Windows.Forms.Panel panel;
        bool isScrollbar = false;

        /// <summary>
        /// 允许弹出新窗口
        /// </summary>
        public bool EnablePopupWindow { get; set; }

        /// <summary>
        /// chrome内核
        /// </summary>
        ChromiumWebBrowser Cr;

        /// <summary>
        /// ie内核
        /// </summary>
        System.Windows.Forms.WebBrowser IE;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CefSharpWebBrowser()
        {
            // No engine exists yet at this point, so setting IsScrollBarEnable here only stores
            // the flag.
            InitializeComponent();
            Home = HomeURL;
            Zoom = 1;
            IsScrollBarEnable = false;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CefSharpWebBrowser(BrowserCore core):this()
        {
            Core = core;
            // The engine is built right away, so a Chromium engine created here never sees an
            // EnablePopupWindow value set after this constructor.
            InitializeBrowser();
        }

        /// <summary>
        /// Chrome内核浏览器初始化完成，可以加载网页时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Injected styles live in the loaded document, so they are applied again after every
            // frame load, to the frame that has just loaded.
            SetScrollBarEnable(IsScrollBarEnable, e.Frame);

            //网页加载完成后更新缩放级别
            e.Browser.GetHost().SetZoomLevel(ZoomLevel);
        }

        private void B_LoadError(object sender, LoadErrorEventArgs e)
        {
            NTrace.LogAppError("Player", "LoadError : {0} \nurl : {1}", e.ErrorText, e.FailedUrl);
        }

        // IE浏览器弹出窗口
        void wb_NewWindow(object sender, CancelEventArgs e)
        {
            // Instead of opening a new window, the control navigates itself to its current
            // StatusText and cancels the window. If that throws, the cancel is skipped and the
            // error is logged.
            try
            {
                (sender as System.Windows.Forms.WebBrowser).Navigate((sender as System.Windows.Forms.WebBrowser).StatusText);
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        //IE浏览器初始化完成
        void wb_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Each completed document gets the body style again, because navigation replaces the
            // body that carried the previous style.
            SetScrollBarEnable(IsScrollBarEnable);
        }

        /// <summary>
        /// 启用触控消息支持
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Message-based touch is turned on for the hosting window only while TabletHelper
            // reports no removed devices.
            if (!WmTouchDevice.TabletHelper.HasRemovedDevices)
            {
                WmTouchDevice.MessageTouchDevice.UseMessageTouch(System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// web 是否显示滚动条
        /// </summary>
        /// <param name="enable"></param>
        public void SetScrollBarEnable(bool enable)
        {
            // The IE path needs no frame because it styles the document body directly.
            if (Core == BrowserCore.IE)
            {
                SetScrollBarEnable(enable, null);
            }
            else
            {
                // Chromium uses the focused frame and falls back to the main frame when no frame
                // has focus.
                var frame = Cr.GetBrowser().FocusedFrame;

                if (frame == null)
                {
                    frame = Cr.GetBrowser().MainFrame;
                }

                SetScrollBarEnable(enable, frame);
            }
        }

        /// <summary>
        /// 是否显示滚动条
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="frame"></param>
        void SetScrollBarEnable(bool enable, IFrame frame)
        {
            if (Core == BrowserCore.IE)
            {
                if (enable)
                {
                    // This replaces the whole inline body style, so ZOOM is written again with the
                    // current Zoom each time. The IE engine gets Zoom only through this style.
                    IE.Document.Body.Style = string.Format(@" -ms-overflow-style: auto; ZOOM: {0}", Zoom);
                }
                else
                {
                    IE.Document.Body.Style = string.Format(@" -ms-overflow-style: none; ZOOM: {0}", Zoom);
                }
            }
            else
            {
                if (enable)
                {
                    // Showing only clears the rule inside an existing style element, so a page
                    // that never had the hiding style is left unchanged. about:blank and 1 are
                    // passed as the script URL and start line.
                    frame.ExecuteJavaScriptAsync(
                    @"
                                var style = document.getElementById('ny1234');
                                if( style!=null)
                                {
                                    style.innerHTML = ""body::-webkit-scrollbar{ }"";
                                    document.head.appendChild(style);
                                }
                            ", about, 1);
                }
                else
                {
                    // Hiding reuses the style element with id ny1234 when the page already has
                    // one, so repeated calls do not pile up elements. appendChild moves an
                    // existing element to the end of head, so its rule comes last.
                    frame.ExecuteJavaScriptAsync(
                    @"
                                var style = document.getElementById('ny1234');
                                if(style == null)
                                {
                                    style = document.createElement('style');
                                    style.id = ""ny1234"";
                                }    
                                style.innerHTML = ""body::-webkit-scrollbar{ display: none ; overflow: hidden; }"";
                                document.head.appendChild(style);
                            ", about, 1);
                }
            }
        }
        
        /// <summary>
        /// 加载指定Web资源
        /// </summary>
        public void Go(string url,bool isClearIECache)
        {
            // Cache clearing applies only to the IE engine. Chromium ignores isClearIECache.
            if (Core == BrowserCore.IE)
            {
                if (isClearIECache)
                {
                    system_cmd.ClearIEtempFolder(false);
                }

                IE.Navigate(url);
            }
            else
            {
                Cr.Load(url);
            }
        }

        /// <summary>
        /// 释放内核资源
        /// </summary>
        internal void Release()
        {
            ShutDownBrowser();
        }

        /// <summary>
        /// 初始化内核
        /// </summary>
        internal void InitializeBrowser()
        {
            // Any engine already built is torn down first, which also empties Host. Changing Core
            // and calling this again therefore swaps engines.
            ShutDownBrowser();

            switch (Core)
            {
                case BrowserCore.IE:
                    if(IE == null)
                    {
                        IE = new System.Windows.Forms.WebBrowser();
                        IE.ObjectForScripting = true;
                        IE.ScriptErrorsSuppressed = true;
                        IE.IsWebBrowserContextMenuEnabled = false;//禁用右键菜单
                        IE.WebBrowserShortcutsEnabled = false;//禁用相关快捷键
                        IE.NewWindow += wb_NewWindow;
                        IE.DocumentCompleted += wb_DocumentCompleted;
                    }
                    Host.Child = IE;              
                    break;
                case BrowserCore.Chrome:
                    if (Cr == null || Cr.IsDisposed)
                    {
                        // A new Chromium starts on about:blank, and Go loads the real address
                        // later.
                        Cr = new ChromiumWebBrowser(about);
                        Cr.Dock = System.Windows.Forms.DockStyle.Fill;
                        Cr.MenuHandler = new ContextMenuHandler();
                        // EnablePopupWindow is read only here, at creation. Without it Chromium
                        // keeps its default popup handling.
                        if (EnablePopupWindow)
                        {
                            Cr.LifeSpanHandler = new LifeSpanHandler();//弹出窗口
                        }
                        Cr.FrameLoadEnd += B_FrameLoadEnd;
                        Cr.LoadError += B_LoadError;
                    }

                    // Chromium sits inside a Windows Forms Panel with its scrollbars hidden rather
                    // than directly in Host. ShutDownBrowser disposes this panel and the browser
                    // docked in it.
                    panel = new System.Windows.Forms.Panel();
                    panel.VerticalScroll.Visible = false;
                    panel.HorizontalScroll.Visible = false;
                    panel.Controls.Add(Cr);
                    Host.Child = panel;
                    break;
                default:
                    break;
            }

            // Set for every Core value, including one that matches no case and leaves Host empty.
            isBrowserInitialized = true;
        }

        /// <summary>
        /// 移除当前内核引用资源
        /// </summary>
        internal void ShutDownBrowser()
        {
            // Cleared first, so IsBrowserInitialized reads false for the whole teardown.
            isBrowserInitialized = false;

            if (IE != null)
            {
                IE.NewWindow -= wb_NewWindow;
                IE.DocumentCompleted -= wb_DocumentCompleted;
                IE.Stop();
                IE.Dispose();
            }

            if (Cr != null)
            {
                Cr.FrameLoadEnd -= B_FrameLoadEnd;
                Cr.LoadError -= B_LoadError;
                // Stop is sent only after the Chromium browser has finished its own
                // initialization.
                if (Cr.IsBrowserInitialized)
                {
                    Cr.Stop();
                }
            }

            //清空宿主下的所有资源
            if (panel != null && !panel.IsDisposed)
            {
                // Disposing the panel also disposes the controls it holds, including the Chromium
                // browser.
                panel.Dispose();
                panel.Controls.Clear();
            }

            // Host is emptied and both engine references are dropped, so later engine-specific
            // calls need InitializeBrowser to run again first.
            Host.Child = null;

            IE = null;
            Cr = null;
        }

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so that ShutDownBrowser runs at most once through this path. Release and
        /// InitializeBrowser can still call it directly.
        /// </summary>
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            // Only Dispose shuts down: the finalizer thread may not touch Host or its controls.
            if (!disposedValue && disposing)
            {
                ShutDownBrowser();

                disposedValue = true;
            }
        }

        ~CefSharpWebBrowser()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(false);
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
            // After an explicit Dispose the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
