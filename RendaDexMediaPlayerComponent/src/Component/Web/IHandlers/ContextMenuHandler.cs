/*
 * Gives Chromium an empty context menu. Every item is removed before the menu is built, and the
 * remaining callbacks return false, so the engine's default handling runs with an empty model and
 * nothing is offered.
 */
using CefSharp;

namespace RendaDex.Media.PlayerComponent.Component.Web.IHandlers
{
    public class ContextMenuHandler : IContextMenuHandler
    {
        //页面请求上下文菜单之前调用。使用模型中的方法，可以阻止/清除上下文菜单，或是否显示。
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Removing every item here is what suppresses the page's right-click menu.
            model.Clear();
        }

        //执行选定的上下文菜单的命令时调用
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        //上下文菜单关闭之后调用
        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        //在显示上下文菜单前调用。自定义上下文菜单模型
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {             
            return false;
        }
    }
}
