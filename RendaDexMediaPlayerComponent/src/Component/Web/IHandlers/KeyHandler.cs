/*
 * Keyboard handler for Chromium that returns false from both callbacks, which leaves every key
 * event to the engine's normal processing.
 */
using CefSharp;

namespace RendaDex.Media.PlayerComponent.Component.Web.IHandlers
{
    public class KeyHandler : IKeyboardHandler
    {
        //执行之前执行，可以用于键盘事件的禁用/启用,返回True将执行cef默认,false 执行自己方法
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        //在按键事件被发送到网页之前调用
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
             CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // isKeyboardShortcut is left as the engine passed it.
            return false;
        }
    }
}
