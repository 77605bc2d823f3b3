using System;

namespace RendaDex.Media.Win32.API
{
    /// <summary>The hWndInsertAfter values of User32.SetWindowPos.</summary>
    public static class WindowPosition
    {
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    }
}
