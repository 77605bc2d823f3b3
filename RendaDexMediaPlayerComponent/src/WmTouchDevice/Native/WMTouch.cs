using System;
using System.Runtime.InteropServices;

namespace WmTouchDevice.Native
{
    [Flags]
    enum TOUCHEVENTF : int
    {
        TOUCHEVENTF_MOVE = 0x0001,
        TOUCHEVENTF_DOWN = 0x0002,
        TOUCHEVENTF_UP = 0x0004,
        TOUCHEVENTF_INRANGE = 0x0008,
        TOUCHEVENTF_PRIMARY = 0x0010,
        TOUCHEVENTF_NOCOALESCE = 0x0020,
        TOUCHEVENTF_PALM = 0x0080
    }

    /*
 * TOUCHINPUT - contact in a multitouch environment
 * used with GetTouchInputInfo
 * see MSDN
 */
    [StructLayout(LayoutKind.Sequential)]
    struct TOUCHINPUT
    {
        /// <summary>
        /// Horizontal location of the event.
        /// </summary>
        public Int32 x;

        /// <summary>
        /// Vertical location of the event.
        /// </summary>
        public Int32 y;

        /// <summary>
        /// Source of the event.
        /// </summary>
        public IntPtr hSource;

        /// <summary>
        /// Touch event identifier.
        /// </summary>
        public Int32 dwID;

        /// <summary>
        /// Touch attributes.
        /// </summary>
        public TOUCHEVENTF dwFlags;


        /// <summary>
        /// Bitwise combination of values indicating which parameters are valid.
        /// </summary>
        public Int32 dwMask;

        /// <summary>
        /// Time stamp of the event.
        /// </summary>
        public Int32 dwTime;

        /// <summary>
        /// Additional information associated with the event.
        /// </summary>
        public IntPtr dwExtraInfo;

        /// <summary>
        /// Horizontal size of the contact area, in units.
        /// </summary>
        public Int32 cxContact;

        /// <summary>
        /// Vertical size of the contact area, in units.
        /// </summary>
        public Int32 cyContact;

    }
}
