// STAND-IN for the P202 ticket printer and its vendor SDK (a device). Compiled into IxneNor.dll,
// beside the other printers: no printer is attached, so it never opens and never prints.
using ixneNor;

namespace IxneNor.Printer
{
    public class P202Printer : IPrinter
    {
        /// <summary>The status the SDK reports when no printer answers.</summary>
        public const int StatusNotConnected = -1;

        /// <summary>The QueuePrintConfig.EErrorType name (a localization key) of a status.</summary>
        public static string GetStatusMessage(int status)
        {
            return (status == 0 ? QueuePrintConfig.EErrorType.STAT_NOERROR : QueuePrintConfig.EErrorType.STAT_CONNECTIONERROR).ToString();
        }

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
