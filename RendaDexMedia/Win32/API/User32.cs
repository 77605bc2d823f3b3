using System;
using System.Runtime.InteropServices;

namespace RendaDex.Media.Win32.API
{
    /// <summary>
    /// The user32 functions the player calls: docking and placing the windows of the external
    /// players and applications, and the cursor.
    /// </summary>
    public static class User32
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, int repaint);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendCopyData(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT data);

        /// <summary>SetWindowLong with the value as the callers compute it (a long holding the 32 bits).</summary>
        public static int SetWindowLong(IntPtr hWnd, int index, long newLong)
        {
            return SetWindowLong32(hWnd, index, unchecked((int)newLong));
        }

        /// <summary>
        /// Sends a command to another program's window: WM_COPYDATA whose dwData is <paramref name="msg"/>
        /// and whose data is <paramref name="text"/> (UTF-16, zero-terminated).
        /// </summary>
        public static IntPtr Send(IntPtr hWnd, int msg, string text)
        {
            IntPtr buffer = Marshal.StringToHGlobalUni(text ?? "");
            try
            {
                var data = new COPYDATASTRUCT
                {
                    dwData = (IntPtr)msg,
                    cbData = ((text ?? "").Length + 1) * 2,
                    lpData = buffer,
                };
                return SendCopyData(hWnd, WM_COPYDATA, IntPtr.Zero, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
