// STAND-IN for the CefSharp browser engine (Chromium), which can't be had: the interfaces, handler
// callbacks, event arguments and enums that the web player and its handlers name. No engine runs
// behind them, so nothing here is ever called back.
using System;

namespace CefSharp
{
    public interface IWebBrowser
    {
        void Load(string url);
    }

    public interface IBrowser
    {
        IFrame FocusedFrame { get; }
        IFrame MainFrame { get; }
        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        void SetZoomLevel(double zoomLevel);
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine);
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    // Named only in the handlers' signatures.
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public interface IPopupFeatures { }
    public interface IWindowInfo { }
    public interface IBrowserSettings { }

    /// <summary>
    /// These enums have no members in this stub, unlike CefSharp's, so only their default value 0
    /// can be named.
    /// </summary>
    public enum CefMenuCommand { }
    public enum CefEventFlags { }
    public enum KeyType { }
    public enum WindowOpenDisposition { }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public interface ILifeSpanHandler
    {
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition,
            bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
    }

    /// <summary>
    /// Unlike CefSharp, whose engine fills these with the loaded browser and frame, this stub has
    /// no constructor that sets them, so they stay null.
    /// </summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
        public IBrowser Browser { get; private set; }
        public IFrame Frame { get; private set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public string ErrorText { get; private set; }
        public string FailedUrl { get; private set; }
    }
}
