/*
 * Drives a receipt printer through the nyTXPrint txAPI wrapper, loaded from the assembly folder.
 * InitPrinter opens the shared api instance using the connection chosen by ConnectType.
 * PrintSample, PrintText, CanBeUsed, GetPrinterStatus and ClosePrinter all use that instance, so
 * InitPrinter has to run first. PrintSample hands text-mode configs to PrintText; otherwise it
 * renders the ticket through QueuePrintConfig to a temporary PNG and prints it. Print opens and
 * closes its own txAPI with fixed sample data and leaves the shared instance untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

using System.IO;

using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using nyTXPrint;

namespace ixneNor
{
	public class TxPrinter:IPrinter
	{
        private QueuePrintConfig pConfig;
        private txAPI api;
		/// <summary>
		/// Status codes from nyTxGetStatus; only STAT_NOERROR is compared against, by CanBeUsed and
		/// by PrintText.
		/// </summary>
		public enum EErrorType
        {
            STAT_UNKNOWN = -1,
            STAT_NOERROR = 0x18,
            STAT_CONNECTIONERROR = 0x90,
            STAT_PAPEROUT = 0x30
        }

        /// <summary> LPT=1， COM=2， USB=3</summary>
        public int ConnectType { get; set; }
        /// <summary> 0=Full, 1=Partial.  default</summary>
        public int CutType { get; set; }
        /// <summary> 0=Inch, 1=mm. default</summary>
        public int UnitType { get; set; }
        /// <summary>
        /// PreFeed is sent as a feed before the content and Feed after it, in the units chosen by
        /// UnitType. PrintSample overwrites both with 0 and 160 on every image print, and those
        /// values persist for later PrintText and Print calls.
        /// </summary>
        public int PreFeed { get; set; }
        public int Feed { get; set; }
        
        /// <summary>
        /// Maps ConnectType 1–3 to the library mode and throws ExSys for anything else. InitPrinter
        /// and Print read it, so a bad value fails before any port is opened.
        /// </summary>
        public TxTypeMode ConnectMode
        {
            get
            {
                switch (ConnectType)
                {
                    case 1:
                        return TxTypeMode.TXM_LPT;
                    case 2:
                        return TxTypeMode.TXM_COM;
                    case 3:
                        return TxTypeMode.TXM_USB;
                    default:
                        throw new ExSys("Unknow your connect type.{0}", ConnectType);
                }
            }
        }

        /// <summary>
        /// Maps 0 and 1 to the library cut enum and throws ExSys otherwise; UnitMode below does the
        /// same for units.
        /// </summary>
        public TxCut CutMode
        {
            get
            {
                switch (CutType)
                {
                    case 0:
                        return TxCut.TXC_FULL;
                    case 1:
                        return TxCut.TXC_PARTIAL;
                    default:
                        throw new ExSys("Unknow your cut type.{0}", CutType);
                }
            }
        }

        public TxUnitType UnitMode
        {
            get
            {
                switch (UnitType)
                {
                    case 0:
                        return TxUnitType.TXU_INCH;
                    case 1:
                        return TxUnitType.TXU_MM;
                    default:
                        throw new ExSys("Unknow your unit type.{0}", UnitType);
                }
            }
        }

		/// <summary>
		/// Defaults are a COM connection, cut type 1, unit type 0, a feed of 5 before the content
		/// and 140 after it.
		/// </summary>
		public TxPrinter()
		{
            pConfig = new QueuePrintConfig();
            ConnectType = 2;
            CutType = 1;
            UnitType = 0;
            PreFeed = 5;
            Feed = 140;
		}

        public bool InitPrinter()
        {
            // The folder gets a trailing backslash before being passed to txAPI; Print repeats the
            // same steps.
            string path = FileHelper.AssemblyFolder;
            if (!path.EndsWith(@"\"))
            {
                path += @"\";
            }

            api = new txAPI(path);
            // The open result is not checked, so InitPrinter returns true whenever the constructor
            // and the open call do not throw.
            api.nyTxOpenPrinter(this.ConnectMode);
            return true;
        }

        public bool ClosePrinter()
        {
            // Depends on InitPrinter, since api is assigned only there. The field still refers to
            // the disposed instance afterwards.
            api.nyTxClosePrinter();
            api.Dispose();
            return true;
        }

        /// <summary>
        /// 用于测试是否可以打印。状态为 0x18 时表示正常。
        /// </summary>
        /// <returns></returns>
        public bool CanBeUsed()
        {
            // Ready only when the status equals 0x18.
            return api.nyTxGetStatus() == (int)EErrorType.STAT_NOERROR;
        }

        public int GetPrinterStatus()
        {
            return api.nyTxGetStatus();
        }

        /// <summary>
        /// Turns a status into text. 8 gives an empty string, and 0x10, 0x20 and 0x80 give fixed
        /// messages. Any other value is shown as four hex digits; for example, 0x30 gives
        /// 未知错误(0030).
        /// </summary>
        public string ParsePrintError(int status)
        {
            if (status == 8) return "";
            else if (status == 0x10) return "处于联机状态";
            else if (status == 0x20) return "缺纸";
            else if (status == 0x80) return "繁忙";
            else return string.Format("未知错误({0:X4})", status);
        }

        /// <summary>
        /// Prints a preview of a layout config using fixed ticket data, through a txAPI instance
        /// opened and closed within this call. The image is saved as PNG without rotation. It is
        /// printed after unit and pre-feed settings with alignment 1 at horizontal position 30,
        /// then fed by Feed and cut by CutType.
        /// </summary>
        public void Print(string config)
        {
            string tempFile = FileHelper.GetTempFile() + ".png";

            string path = FileHelper.AssemblyFolder;
            if (!path.EndsWith(@"\"))
            {
                path += @"\";
            }
            nyTXPrint.txAPI separatePrinter = new txAPI(path);
            try
            {
                // 必须生成 png,因为打印机能打印的格式只有3种：bmp/png/gif . 
                using (var img = pConfig.CreateQueueBitmap("A001", "身份证办理", 1, "1,2,3", "", "", "", config, "", null))
                {
                    img.Save(tempFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                
                // nyTxSetupSerial is called only when the connection mode is USB.
                separatePrinter.nyTxOpenPrinter(this.ConnectMode);
                if (this.ConnectMode == TxTypeMode.TXM_USB)
                {
                    separatePrinter.nyTxSetupSerial();
                }
                int error = separatePrinter.nyTxGetStatus();
                ParsePrintError(error);

                // After init and font reset, the settings go out in the order unit, pre-feed,
                // alignment, horizontal position, before the image is sent.
                separatePrinter.nyTxInit();
                separatePrinter.nyTxResetFont();

                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_UNIT, this.UnitType, 0);
                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.PreFeed, 0);
                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_ALIGN, 1, 0);  //0 = left, 1 = center, 2 = right.
                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_HORPOS, 30, 0);
                separatePrinter.nyTxPrintImage(tempFile);
                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.Feed, 0);   // 修正裁剪 9-15 英寸
                separatePrinter.nyTxDoFunction(nyTXPrint.TxFunType.TXF_CUT, this.CutType, 0); //0 = Full Cut, 1 = Half Cut (1/3 from Ribbon)
            }
            finally
            {
                // The temp file is removed, and the separate printer is closed and disposed, even
                // when rendering or printing throws.
                if (System.IO.File.Exists(tempFile))
                {
                    FileHelper.DeleteFile(tempFile);
                }
                separatePrinter.nyTxClosePrinter();
                separatePrinter.Dispose();
            }
        }

        public void PrintSample(string ticket, int waitPersion)
        {
        }

        /// <summary>
        /// Uses the same style-JSON entries and placeholders as MsPrinter.PrintText, sent through
        /// the shared api. A pre-feed comes first. Each "text" entry sets alignment, interline
        /// distance and character size (its scale used for both axes) before its line. Each
        /// "feedline" entry resets to left alignment, interline 50 and size 1, then outputs an
        /// empty line. Other LineType values are skipped. It prints only when the status is 0x18,
        /// and ends with Feed, a cut by CutType and a font reset.
        /// </summary>
        public void PrintText(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string styleData, string idCardNo, string cardName, string avgwaittime)
        {
            if (string.IsNullOrWhiteSpace(styleData))
            {
                return;
            }
            if (this.api.nyTxGetStatus() == (int)TxPrinter.EErrorType.STAT_NOERROR)
            {
                api.nyTxResetFont();
                var modles = JsonHelper.DeserializeObject<List<MsPrintStyleModel>>(styleData);
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.PreFeed, 0);
                foreach (var m in modles)
                {
                    if (m.LineType.ToLower() == "text")
                    {
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_ALIGN, m.LineAlign, 0);  //0 = left, 1 = center, 2 = right.
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_INTERLINE, m.LineSpace, 0);  //inter line distance
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_CHARSIZE, m.LineFontScale, m.LineFontScale);
                        // Placeholders are filled in order, so with ticket A001 and 3 waiting,
                        // "{T}: {P}" becomes "A001: 3". The StringBuilder is turned straight back
                        // into a string for nyTxOutputStringLn.
                        api.nyTxOutputStringLn(new StringBuilder(m.LineContent.Replace("{T}", ticket).Replace("{S}", serverTypeName)
                            .Replace("{P}", waitPersion.ToString()).Replace("{W}", waitingWindow).Replace("{I}", idCardNo).Replace("{N}", cardName)
                            .Replace("{Time}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Replace("{AVGWAIT}", avgwaittime))
                            .ToString());
                    }
                    else if (m.LineType.ToLower() == "feedline")
                    {
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_ALIGN, 0, 0);  //0 = left, 1 = center, 2 = right.
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_INTERLINE, 50, 0);  //inter line distance
                        api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_CHARSIZE, 1, 1);
                        api.nyTxOutputStringLn("");
                    }
                }
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.Feed, 0);
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_CUT, this.CutType, 0); //0 = Full Cut, 1 = Half Cut (1/3 from Ribbon)
                api.nyTxResetFont();
            }
        }

        /// <summary>
        /// Returns without printing for an empty ticket or a zero waiting count, and hands
        /// text-mode configs to PrintText. Otherwise it renders the ticket, rotates it 180 degrees
        /// in place and saves it as PNG. The image goes through the shared api with unit, pre-feed,
        /// image, feed and cut, and no status check runs first.
        /// </summary>
        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname, string idCardNo, string cardName, string config, string ewmaddress, string avgwaittime)
		{
            if (string.IsNullOrEmpty(ticket))
            {
                return;
            }
            if (waitPersion == 0)
            {
                return;
            }
            if (pConfig.IsPrintText(config))
            {
                var styleDatas = pConfig.GetStyleData(config);
                PrintText(ticket, serverTypeName, waitPersion, waitingWindow, styleDatas, idCardNo, cardName, avgwaittime);
                return;
            }

            string tempFile = FileHelper.GetTempFile() + ".png";

            // These assignments change the instance's properties, not just this print job.
            this.PreFeed = 0;
            this.Feed = 160;
            try
            {
                // 必须生成 png,因为打印机能打印的格式只有3种：bmp/png/gif . 
                using (var img = this.pConfig.CreateQueueBitmap(ticket, serverTypeName, waitPersion, waitingWindow, winname, idCardNo, cardName, config, ewmaddress, avgwaittime))
                {
                    // 必须翻转，否则打印出来的图片相反。  
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    img.Save(tempFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                // No alignment or horizontal position is sent on this path, unlike Print.
                api.nyTxInit();
                api.nyTxResetFont();
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_UNIT, this.UnitType, 0);
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.PreFeed, 0);
                api.nyTxPrintImage(tempFile);
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_FEED, this.Feed, 0);   // 修正裁剪 9-15 英寸
                api.nyTxDoFunction(nyTXPrint.TxFunType.TXF_CUT, this.CutType, 0); //0 = Full Cut, 1 = Half Cut (1/3 from Ribbon)
            }
            finally
            {
                // The temp file is deleted even if rendering or printing throws, and the shared
                // api stays open for later calls.
                if (System.IO.File.Exists(tempFile))
                {
                    FileHelper.DeleteFile(tempFile);
                }
            }
		}
	}
}
