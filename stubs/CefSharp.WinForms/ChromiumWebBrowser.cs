// STAND-IN for the CefSharp browser engine (Chromium) in its WinForms control, which can't be had. The
// control is a plain WinForms control (so a WindowsFormsHost can hold it) that shows an empty area: no
// browser is ever created, so it never loads a page and raises none of its events.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        /// <param name="address">the first page to load</param>
        public ChromiumWebBrowser(string address)
        {
        }

        public IContextMenuHandler MenuHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>Whether the engine has created the browser: never.</summary>
        public bool IsBrowserInitialized
        {
            get { return false; }
        }

        /// <returns>the browser, or null while none has been created</returns>
        public IBrowser GetBrowser()
        {
            return null;
        }

        public void Load(string url)
        {
        }

        public void Stop()
        {
        }
    }
}
