/*
 * WPF control that hosts a WinForms WebBrowser inside the IEHost WindowsFormsHost and shows web
 * pages on demand. The browser is created hidden. SetUrl navigates it and makes both the browser
 * and the control visible, and Release hides the control and replaces the browser with a fresh
 * one. Every navigation restarts the ReturnTimeListener countdown, pop-up windows are cancelled
 * and sent into the same browser when possible, and loaded pages get their scrollbars hidden. The
 * home and back images are loaded once from the BtnImage folder beside the assembly and cached in
 * static fields.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Core;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Forms.WebBrowser;
using WindowsFormsHost = System.Windows.Forms.Integration.WindowsFormsHost;

namespace RendaDex.Media.PlayerComponent.Web
{
    /// <summary>
    /// BtnControl.xaml 的交互逻辑
    /// </summary>
    public partial class BtnControl : UserControl
    {
        static BitmapImage imgHome;

        private WebBrowser wb;

        public static BitmapImage ImgHome
        {
            get
            {
                // Loaded lazily on first access and shared by every instance.
                if (imgHome != null)
                    return imgHome;
                //home.png
                imgHome = new BitmapImage(new Uri(Path.Combine(FileHelper.AssemblyFolder, "BtnImage/home.png")));
                return imgHome;
            }
        }

        public PlayerConfig pcf { get; set; }
        static BitmapImage imgBack;

        public static BitmapImage ImgBack
        {
            get
            {
                if (imgBack != null)
                    return imgBack;
                imgBack = new BitmapImage(new Uri(Path.Combine(FileHelper.AssemblyFolder, "BtnImage/back.png")));
                return imgBack;
            }
        }

        private void createNew_wb()
        {
            try
            {
                // The old browser is detached from the host before it is disposed, then memory is
                // flushed; errors here are logged and a new browser is still created.
                if (wb != null)
                {
                    IEHost.Child = null;
                    wb.Dispose();
                    wb = null;
                    system_clear.FlushMemory();
                }
            }
            catch (Exception ex)
            {

                NTrace.LogAppError("Player", ex);
            }

            wb = new WebBrowser();
            //用JS调用C# 
            wb.ObjectForScripting = true;
            wb.ScriptErrorsSuppressed = true;
            wb.IsWebBrowserContextMenuEnabled = false;//是否可以右键

            wb.WebBrowserShortcutsEnabled = false;//是否允许快捷键（是否可以刷新）
            wb.NewWindow += wb_NewWindow;
            wb.Navigated += wb_Navigated;
            wb.DocumentCompleted += wb_DocumentCompleted;
            // Both the browser and the control stay hidden until SetUrl shows them.
            wb.Visible = false;
            IEHost.Child = wb;
            Visibility = Visibility.Hidden;
        }

        public BtnControl()
        {
            InitializeComponent();
            createNew_wb();
        }
        private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser _wb = sender as WebBrowser;
            if (_wb.ReadyState == WebBrowserReadyState.Complete)
            {
                // Runs only once the document is fully loaded; the IE-specific -ms-overflow-style
                // none hides the page's scrollbars and replaces any inline body style.
                _wb.Document.Body.Style = string.Format(" -ms-overflow-style: none;");
            }
        }
        private void wb_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Each navigation restarts the idle countdown, so the timeout event fires only after
            // the page has been left alone for the full period.
            ReturnTimeListener.ResetReturnTime();
        }

        private void wb_NewWindow(object sender, CancelEventArgs e)
        {
            try
            {
                NTrace.LogAppMessage("Player", "StatusText=>{0}", wb.StatusText);
                NTrace.LogAppMessage("Player", "Url=>{0}", wb.Url);

                // When the status text holds an http or https address, the current browser
                // navigates there instead of opening a new window; any other text leaves the page
                // unchanged, and the pop-up itself is cancelled below.
                if (wb.StatusText.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                {
                    wb.Navigate(wb.StatusText);
                }
                else if (wb.StatusText.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    wb.Navigate(wb.StatusText);
                }

                e.Cancel = true;
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// 清空后设置Uri
        /// </summary>
        /// <param name="uri"></param>
        public void SetUrl(Uri uri, bool isClearIECache)
        {
            if (isClearIECache)
            {
                // With cache clearing, IE's temp folder is emptied first, and after navigating a
                // complete refresh is requested.
                system_cmd.ClearIEtempFolder(false);
                wb.Navigate(uri);
                wb.Refresh(WebBrowserRefreshOption.Completely);
            }
            else
            {
                wb.Navigate(uri);
            }
            wb.Visible = true;
            Visibility = Visibility.Visible;
        }

        public void Release()
        {
            Visibility = Visibility.Hidden;
            // Recreating the browser discards the current page and its state rather than only
            // hiding it.
            createNew_wb();
        }
    }
}
