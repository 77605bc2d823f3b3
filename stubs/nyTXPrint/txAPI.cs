// STAND-IN for the nyTXPrint printer SDK (a device): no printer is attached, so the
// printer is never opened and its status always reads "connection error" (0x90).
// The two naming schemes of the SDK's versions, as the printer classes use them, are aliases.
using System;

namespace nyTXPrint
{
    public enum TxTypeMode
    {
        TXM_LPT = 0,
        TXM_COM = 1,
        TXM_USB = 2,
        nyTX_TYPE_COM = TXM_COM,
        nyTX_TYPE_PDRV = TXM_USB,
        nyTX_TYPE_NET = 3,
    }

    public enum TxCut
    {
        TXC_FULL = 0,
        TXC_PARTIAL = 1,
        nyTX_CUT_FULL = TXC_FULL,
        nyTX_CUT_PART = TXC_PARTIAL,
    }

    public enum TxUnitType
    {
        TXU_INCH = 0,
        TXU_MM = 1,
        nyUNIT_INCH = TXU_INCH,
        nyUNIT_CM = 2,
    }

    public enum TxFunType
    {
        TXF_UNIT = 1,
        TXF_FEED = 2,
        TXF_ALIGN = 3,
        TXF_HORPOS = 4,
        TXF_CUT = 5,
        TXF_INTERLINE = 6,
        TXF_CHARSIZE = 7,
        nyTX_BASE_UNIT_TYPE = TXF_UNIT,
        nyTX_BASE_FEED_LINES = TXF_FEED,
        nyTX_BASE_ALIGNMENT = TXF_ALIGN,
        nyTX_BASE_CUT = TXF_CUT,
        nyTX_BASE_LINE_SPACE = TXF_INTERLINE,
        nyTX_BASE_CHAR_SIZE = TXF_CHARSIZE,
    }

    public class txAPI : IDisposable
    {
        public const int StatusNotConnected = 0x90;

        private bool open;

        /// <param name="folder">the folder of the SDK's native library</param>
        public txAPI(string folder)
        {
        }

        public bool nyTxOpenPrinter(TxTypeMode mode)
        {
            open = false;
            return open;
        }

        public void nyTxClosePrinter()
        {
            open = false;
        }

        public int nyTxGetStatus()
        {
            return StatusNotConnected;
        }

        public bool nyTxSetupSerial() { return open; }
        public bool nyTxInit() { return open; }
        public bool nyTxResetFont() { return open; }
        public bool nyTxDoFunction(TxFunType function, int param1, int param2) { return open; }
        public bool nyTxPrintImage(string path) { return open; }
        public bool nyTxOutputStringLn(string text) { return open; }

        public void Dispose()
        {
            nyTxClosePrinter();
        }
    }
}
