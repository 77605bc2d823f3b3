/*
 * Stops Chromium from opening popup windows by loading each popup's target URL into the same
 * browser. It also answers every window close request with true.
 */
using CefSharp;

namespace RendaDex.Media.PlayerComponent.Component.Web.IHandlers
{
    public class LifeSpanHandler : ILifeSpanHandler
    {
        //javascript 请求关闭窗口之前调用该方法，表示用户正在离开页面。这将导致onbeforeunload事件被激发。
        //如返回flase，close被执行，返回true则忽略（继续驻留窗口）
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return true;
        }

        //浏览器创建完成之后调用
        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {

        }

        //浏览器关闭之前调用
        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {

        }

        //在创建弹出窗口之前调用
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // No new browser is created. The target loads in the calling control, and returning
            // true cancels the popup itself, so the new page replaces the current one.
            newBrowser = null;
            // 可以在这里处理新窗口的创建方式  
            browserControl.Load(targetUrl);
            // 默认屏蔽  
            return true;
        }
    }
}
