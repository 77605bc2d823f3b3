/*
 * Sets the Silent property of the ActiveX browser behind a Windows Forms WebBrowser through
 * reflection, which turns its script error dialogs off or on. If the private field is missing or
 * null, nothing is set.
 */
using System.Reflection;
using System.Windows.Forms;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Util
{
    public static class WebBrowserExtensions
    {
        //用于隐藏来自IE的javascript错误
        public static void SuppressScriptErrors(this WebBrowser webBrowser, bool hide)
        {
            FieldInfo fi = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi == null)
                return;

            object browser = fi.GetValue(webBrowser);
            if (browser == null) return;

            browser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, browser, new object[] { hide });
        }
    }
}
