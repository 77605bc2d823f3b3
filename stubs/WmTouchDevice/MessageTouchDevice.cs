// STAND-IN for the WmTouchDevice library's WM_TOUCH support (a touch device), of which Media.PlayerComponent holds only
// the native declarations (src/WmTouchDevice/Native): no touch device is attached, none is removed,
// and a window keeps WPF's own touch handling.
using System.Windows;

namespace WmTouchDevice
{
    public static class TabletHelper
    {
        /// <summary>Whether WPF's own tablet devices have been removed.</summary>
        public static bool HasRemovedDevices
        {
            get { return false; }
        }
    }

    public static class MessageTouchDevice
    {
        /// <summary>Makes a window take its touches from WM_TOUCH messages.</summary>
        public static void UseMessageTouch(Window window)
        {
        }
    }
}
