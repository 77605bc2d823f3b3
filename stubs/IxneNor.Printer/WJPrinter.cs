// STAND-IN for the WJ ticket printer and its vendor SDK (a device). Compiled into IxneNor.dll,
// beside the other printers: no printer is attached, so it never opens and never prints.
using ixneNor;

namespace IxneNor.Printer
{
    public class WJPrinter : IPrinter
    {
        /// <summary>The status the SDK reports when no printer answers (neither ready nor paper out).</summary>
        public const int StatusNotConnected = 0;

        public bool InitPrinter() { return false; }
        public bool ClosePrinter() { return true; }
        public bool CanBeUsed() { return false; }
        public int GetPrinterStatus() { return StatusNotConnected; }

        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname,
            string idCardNo, string cardName, string config, string ewmpath, string avgWaitingTime)
        {
        }
    }
}
