/*
 * Declares what a queue-ticket printer must do: open and close the device, report whether it is
 * usable and give a numeric status, and print one ticket from caller-supplied text and count
 * fields.
 */
using IxneNor.Printer;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using System.Drawing.Imaging;

namespace ixneNor
{
    /// <summary>
    /// 打印排队号
    /// </summary>
    public interface IPrinter
    {
        bool InitPrinter();
        bool ClosePrinter();
        bool CanBeUsed();
        int GetPrinterStatus();
        void PrintSample(string ticket,
            string serverTypeName,
            int waitPersion,
            string waitingWindow,
            string winname,
            string idCardNo,
            string cardName,
            string config,
            string ewmpath,
            string avgWaitingTime);
    }
}
