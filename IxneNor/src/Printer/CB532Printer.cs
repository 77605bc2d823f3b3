/*
 * Drives a USB thermal printer through functions imported from PrinterDLL.dll, keeping the handle
 * returned at InitPrinter in hPrinter for every later call. PrintSample picks one of two output
 * paths from the config. The text path sends styled lines parsed from JSON. The bitmap path
 * renders the ticket, converts it to 1 bit per pixel, rotates it and prints it from a temporary
 * BMP. Both paths query the paper status first and send nothing unless it equals 18 or 30, and
 * both end with a 150-dot-line feed, a partial cut and a reset.
 */
using System;
using System.Collections.Generic;
using ixneNor;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using System.IO;
using System.Drawing.Drawing2D;

namespace IxneNor.Printer
{
    /// <summary>
    /// 厦门金鹏的热敏打印机，型号未知。
    /// </summary>
    public class CB532Printer : IPrinter
    {
        /// <summary>
        /// Supplies the text-or-image decision, the style data and the rendered bitmap for
        /// PrintSample.
        /// </summary>
        private QueuePrintConfig pConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CB532Printer()
        {
            this.pConfig = new QueuePrintConfig();
        }

        /// <summary>
        /// Native handle shared by all methods; it stays IntPtr.Zero until InitPrinter stores the
        /// result of Printer_Port_Open.
        /// </summary>
        IntPtr hPrinter = IntPtr.Zero;

        /// <summary>
        /// Port types for Printer_Port_Open; InitPrinter passes the USB value as the port type and
        /// the COM value, 0, in the baud-rate position.
        /// </summary>
        const int C_PRINTER_PORT_COM = 0;
        const int C_PRINTER_PORT_LPT = 1;
        const int C_PRINTER_PORT_USB = 2;
        const int C_PRINTER_PORT_NET = 3;
        const int C_PRINTER_PORT_VLPT = 4;

        /// <summary>
        /// Cut types for Printer_Control_CutPaper; both print paths use the partial cut.
        /// </summary>
        const int C_PRINTER_CUT_FULL = 0;
        const int C_PRINTER_CUT_PART = 1;
       
        /// <summary>
        /// Selectors for the iType argument of Printer_Query_Status; only the paper selector, 4, is
        /// queried in this class.
        /// </summary>
        const int C_PRINTER_STATUS_ONLINE = 1;
        const int C_PRINTER_STATUS_DOOR = 2;
        const int C_PRINTER_STATUS_CUT = 3;
        const int C_PRINTER_STATUS_PAPER = 4;
        const int C_PRINTER_STATUS_HEAT = 5;
        const int C_PRINTER_STATUS_BUFFER = 6;
        const int C_PRINTER_STATUS_DRAWER = 7;
        const int C_PRINTER_STATUS_JAM = 8;

        /// <summary>
        /// Entry points of PrinterDLL.dll bound by name through P/Invoke; every one except
        /// Printer_Query_Version takes the handle returned by Printer_Port_Open.
        /// </summary>
        [DllImport("PrinterDLL.dll")]
        public static extern IntPtr Printer_Port_Open(string strPortName, int lBaudRate, int lPortType);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Port_Close(IntPtr hPrinterID);

        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Control_CutPaper(IntPtr hPrinterID, int iType, int iLines);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Control_CashDraw(IntPtr hPrinterID, int iNum, int iTimeOn, int iTimeOff);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Control_BlackMark(IntPtr hPrinterID);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Control_FeedLines(IntPtr hPrinterID, int iDotLines);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Control_BackLines(IntPtr hPrinterID, int iDotLines);

        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_Reset(IntPtr hPrinterID);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_Encoding(IntPtr hPrinterID, int lEncoding);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_Font(IntPtr hPrinterID, int iFont, Boolean bBold, Boolean bDoubleWidth, Boolean bDoubleHeight, Boolean bUnderLine);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_FontSize(IntPtr hPrinterID, int iWidth, int iHeight);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_OppositeColor(IntPtr hPrinterID, Boolean bOppsite);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_FontBold(IntPtr hPrinterID, Boolean bBold);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_AlignType(IntPtr hPrinterID, int lAlignType);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_LeftMargin(IntPtr hPrinterID, int iLeftMargin);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_RightMargin(IntPtr hPrinterID, int iRightMargin);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_LineSpace(IntPtr hPrinterID, int iSpace);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_BlackMarkValue(IntPtr hPrinterID, int iType, int iDir, int lOffset);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Set_BmpInFlash(IntPtr hPrinterID, int iNumber, string lpFilePath);

        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_String(IntPtr hPrinterID, string lpStr);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_Data(IntPtr hPrinterID, string lpBuffer, int iLength);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_File(IntPtr hPrinterID, string lpFilePath);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_Logo(IntPtr hPrinterID, int iNumber);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_Bitmap(IntPtr hPrinterID, int iType, string lpFilePath);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_BmpInFlash(IntPtr hPrinterID, int iNumber, int iType);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_Barcode(IntPtr hPrinterID, int iType, int iWidth, int iHeight, int iHRI, String lpString);
        [DllImport("PrinterDLL.dll")]
        public static extern Boolean Printer_Output_QR(IntPtr hPrinterID, int iWidth, String lpString);

        /// <summary>
        /// Takes no handle, so it can be called before a port is opened.
        /// </summary>
        [DllImport("PrinterDLL.dll")]
        public static extern Int32 Printer_Query_Version();

        //Type:1--Status Of ONLINE/OFFLINE
        //Type:2--Status Of Front Door
        //Type:3--Status Of Cut
        //Type:4--Status Of Paper
        //Type:5--Status Of Heat
        //Type:6--Status Of Buffer
        [DllImport("PrinterDLL.dll")]
        public static extern int Printer_Query_Status(IntPtr hPrinterID, int iType);

        /// <summary>
        /// 初始化打印机。
        /// </summary>
        /// <returns></returns>
        public bool InitPrinter()
        {
            // Opens with an empty port name, a baud rate of 0 and the USB port type; success is
            // judged only by comparing the returned handle with -1.
            hPrinter = Printer_Port_Open("", C_PRINTER_PORT_COM, C_PRINTER_PORT_USB);
            if (hPrinter.ToInt32() != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 关闭打印机
        /// </summary>
        /// <returns></returns>
        public bool ClosePrinter()
        {
            // Passes the stored handle and returns the library's Boolean result directly.
            return Printer_Port_Close(hPrinter);
        }

        /// <summary>
        /// 是否可以继续打印
        /// </summary>
        /// <returns></returns>
        public bool CanBeUsed()
        {
            // Queries the paper status and treats only codes 18 and 30 as usable; the same pair
            // gates both print paths.
            int iStatus = Printer_Query_Status(hPrinter, C_PRINTER_STATUS_PAPER);
            return iStatus == 18 || iStatus == 30;
        }

        /// <summary>
        /// 获取打印机的状态
        /// </summary>
        /// <returns></returns>
        public int GetPrinterStatus()
        {
            // Returns the raw code from the paper selector, not a combined status.
            return Printer_Query_Status(hPrinter, C_PRINTER_STATUS_PAPER);
        }

        /// <summary>
        /// 转换单色位图，如果直接使用彩色位图打印，会导致打印出来图片不对，首先要转换格式。
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static Bitmap BitmapTo1Bpp(Bitmap img)
        {
            // Thresholds each source pixel by its HSL brightness: 0.5 or above sets the pixel's
            // bit and anything darker leaves it 0. Rows are packed most significant bit first into
            // a new 1bpp bitmap, which the caller must dispose.
            int w = img.Width;
            int h = img.Height;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
            for (int iY = 0; iY < h; iY++)
            {
                // A packed row holds (w + 7) / 8 bytes; for w = 10 that is 2 bytes, and pixel 9
                // sets bit 0x80 >> 1 = 0x40 of byte 1.
                byte[] scan = new byte[(w + 7) / 8];
                for (int iX = 0; iX < w; iX++)
                {
                    //灰度值＝brightness*255； brightness为HSL颜色模式的亮度值。
                    if (img.GetPixel(iX, iY).GetBrightness() >= 0.5)
                        scan[iX / 8] |= (byte)(0x80 >> (iX % 8));
                }
                // Each row is copied to Scan0 + Stride * iY because Stride can be larger than the
                // packed length; only scan.Length bytes are written, so the padding bytes beyond
                // them are left as they are.
                System.Runtime.InteropServices.Marshal.Copy(scan, 0, (IntPtr)((int)data.Scan0 + data.Stride * iY), scan.Length);
            }
            // Unlocking commits the written rows before the bitmap is returned.
            bmp.UnlockBits(data);

            return bmp;
        }

        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname, string idCardNo, string cardName, string config, string ewmaddress, string avgwaittime)
        {
            // An empty ticket or a waiting count of zero prints nothing and leaves the printer
            // untouched.
            if (string.IsNullOrEmpty(ticket) || waitPersion == 0)
            {
                return;
            }

            // Text mode sends styled lines straight to the printer and skips the image path
            // entirely.
            if (pConfig.IsPrintText(config))
            {
                string styleData = pConfig.GetStyleData(config);
                PrintText(ticket, serverTypeName, waitPersion, waitingWindow, styleData, idCardNo, cardName, avgwaittime);
                return;
            }
            
            // The .bmp suffix matches the ImageFormat.Bmp save below, because
            // Printer_Output_Bitmap reads the file by path.
            string tmpFile = FileHelper.GetTempFile() + ".bmp";
            try
            {
                // The source bitmap is disposed once it has been converted; only the 1bpp copy is
                // rotated 180 degrees and written to disk.
                using (var bitmapSrc = pConfig.CreateQueueBitmap(ticket, serverTypeName, waitPersion, waitingWindow, winname, idCardNo, cardName, config, ewmaddress, avgwaittime))
                {
                    using (var bitmap = BitmapTo1Bpp(bitmapSrc))
                    {
                        bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                        bitmap.Save(tmpFile, System.Drawing.Imaging.ImageFormat.Bmp);
                    }
                }

                // The status is checked only after the image has been rendered and saved, so for
                // any code other than 18 or 30 that work is discarded and the finally block still
                // deletes the file.
                int iStatus = Printer_Query_Status(hPrinter, C_PRINTER_STATUS_PAPER);
                if (iStatus == 18 || iStatus == 30)
                {
                    // A reset before and after the job, so the next job starts from the printer's
                    // defaults rather than from this ticket's settings.
                    Printer_Set_Reset(hPrinter);
                    Printer_Output_Bitmap(hPrinter, 33, tmpFile);

                    // Feeds 150 dot lines, then cuts partially with 0 as the cut call's line
                    // count.
                    Printer_Control_FeedLines(hPrinter, 150);
                    Printer_Control_CutPaper(hPrinter, C_PRINTER_CUT_PART, 0);
                    Printer_Set_Reset(hPrinter);
                }
            }
            finally
            {
                if (File.Exists(tmpFile))
                {
                    FileHelper.DeleteFile(tmpFile);
                }
            }
            return;
        }

        /// <summary>
        /// Returns without printing when styleData is blank or the paper status is not 18 or 30;
        /// otherwise each style entry becomes one output line. Entries whose LineType, ignoring
        /// case, is neither text nor feedline are skipped.
        /// </summary>
        void PrintText(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string styleData, string idCardNo, string cardName, string avgwaittime)
        {
            if (string.IsNullOrWhiteSpace(styleData))
            {
                return;
            }
            int iStatus = Printer_Query_Status(hPrinter, C_PRINTER_STATUS_PAPER);
            if (iStatus == 18 || iStatus == 30)
            {
                Printer_Set_Reset(hPrinter);
                // styleData must be a JSON array of MsPrintStyleModel; every entry needs a
                // non-null LineType, and text entries also need a non-null LineContent.
                var styles = JsonHelper.DeserializeObject<List<MsPrintStyleModel>>(styleData);
                foreach (var style in styles)
                {
                    if (style.LineType.ToLower() == "text")
                    {
                        // Alignment, line spacing and font scale come from the entry, and the
                        // single LineFontScale sets both width and height.
                        Printer_Set_AlignType(hPrinter, style.LineAlign);
                        Printer_Set_LineSpace(hPrinter, style.LineSpace);
                        Printer_Set_FontSize(hPrinter, style.LineFontScale, style.LineFontScale);
                        // Placeholders are replaced in the order {T}, {S}, {P}, {W}, {I}, {N},
                        // {Time} (current local time as yyyy-MM-dd HH:mm:ss) and {AVGWAIT}, and
                        // CRLF ends the line; for example, "No. {T}, {P} waiting" with ticket A001
                        // and waitPersion 3 prints "No. A001, 3 waiting".
                        Printer_Output_String(hPrinter, style.LineContent.
                            Replace("{T}", ticket)
                            .Replace("{S}", serverTypeName)
                            .Replace("{P}", waitPersion.ToString())
                            .Replace("{W}", waitingWindow)
                            .Replace("{I}", idCardNo)
                            .Replace("{N}", cardName)
                            .Replace("{Time}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                            .Replace("{AVGWAIT}", avgwaittime) + "\r\n");
                    }
                    else if (style.LineType.ToLower() == "feedline")
                    {
                        // A feedline entry sends an empty line with alignment 0, spacing 50 and
                        // scale 1; these settings hold until the next text entry sets its own.
                        Printer_Set_AlignType(hPrinter, 0);
                        Printer_Set_LineSpace(hPrinter, 50);
                        Printer_Set_FontSize(hPrinter, 1, 1);
                        Printer_Output_String(hPrinter, "\r\n");
                    }
                }

                // After the last entry, a 150-dot-line feed and one more CRLF come before the
                // partial cut and the final reset.
                Printer_Control_FeedLines(hPrinter, 150);
                Printer_Output_String(hPrinter, "\r\n");
                Printer_Control_CutPaper(hPrinter, C_PRINTER_CUT_PART, 0);
                Printer_Set_Reset(hPrinter);
            }
            return;
        }

    }
}
