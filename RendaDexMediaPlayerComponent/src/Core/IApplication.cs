/*
 * Contract for controlling an external application's window: show it, optionally by executable
 * path and parameter, then move, hide and close it, with its bounds held in RectWindow.
 */
using System.Drawing;

namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 应用程序接口
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// 获取或者设置外部应用程序的窗过
        /// </summary>
        /// <value>外部应用程序的窗口</value>
        Rectangle RectWindow { get; set; }

        void ShowWindows();
        void ShowWindows(string exePath);
        void ShowWindows(string exePath,string parameter);

        void MoveWindows();

        void HideWindows();

        void CloseWindows();
         
    }
}
