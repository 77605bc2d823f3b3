/*
 * Drives a receipt printer through the native Msprintsdk.dll exports declared below, printing
 * queue tickets either as formatted text lines or as a rendered image. PrintSample is the entry
 * point: QueuePrintConfig decides from the config string whether to take the text path, which is
 * PrintText with style JSON, or to render a ticket bitmap. The bitmap path shrinks the image to 1
 * bpp with BitmapTo1Bpp, rotates it and sends it to the printer as a temporary BMP file.
 * InitPrinter selects the USB port automatically and initialises the native layer. Each print path
 * checks GetStatus before sending anything and ends with a cut followed by SetClean.
 */
using System;
using System.Collections.Generic;

using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

// msprintdll
namespace ixneNor
{
    public class MsPrinter : IPrinter
    {
        /// <summary>
        /// Created once in the constructor and used by PrintSample both for the text-versus-image
        /// decision and for building the ticket bitmap.
        /// </summary>
        private QueuePrintConfig pConfig;

        /// <summary>
        /// Native entry points. The wrappers below treat a return of 0 from SetInit, SetClose and
        /// GetStatus as success, and ignore the results of the formatting and printing calls.
        /// </summary>
        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 SetInit();

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetClean();

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetClose();

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetAlignment(int iAlignment);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetBold(int iBold);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetLinespace(int iLinespace);

        /// <summary>
        /// StringBuilder arguments are marshalled as ANSI because of CharSet.Ansi, so how the
        /// Chinese text in the print calls arrives depends on the system code page.
        /// </summary>
        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetPrintport(StringBuilder strPort, int iBaudrate);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintString(StringBuilder strData);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintSelfcheck();

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int GetStatus();

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintFeedline(int iLine);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintCutpaper(int iMode);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetSizetext(int iHeight, int iWidth);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetSizechinese(int iHeight, int iWidth, int iUnderline, int iChinesetype);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetItalic(int iItalic);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintDiskbmpfile(StringBuilder strData);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintQrcode(StringBuilder strData, int iLmargin, int iMside, int iRound);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int GetProductinformation(int Fstype, StringBuilder FIDdata);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintTransmit(string strCmd, int iLength);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int GetTransmit(string strCmd, int iLength, StringBuilder strRecv, int iRelen);

        [DllImport("Msprintsdk.dll", CharSet = CharSet.Ansi)]
        public static extern int SetUsbportauto();

        public MsPrinter()
        {
            pConfig = new QueuePrintConfig();
        }

        public bool InitPrinter()
        {
            // The result of SetUsbportauto is ignored; only SetInit's result decides success.
            SetUsbportauto();
            return SetInit() == 0;
        }

        public bool ClosePrinter()
        {
            return SetClose() == 0;
        }

        public bool CanBeUsed()
        {
            return GetStatus() == 0;
        }

        public int GetPrinterStatus()
        {
            return GetStatus();
        }

        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname, string idCardNo, string cardName, string config, string ewmaddress, string avgwaittime)
        {
            // Nothing is printed for an empty ticket or a zero waiting count, and the caller gets
            // no sign that the call was skipped.
            if (string.IsNullOrEmpty(ticket) || waitPersion == 0)
            {
                return;
            }
            // When the config selects text mode, the style JSON taken from the config is printed
            // line by line and the whole bitmap path below is skipped.
            if (pConfig.IsPrintText(config))
            {
                var styleDatas = pConfig.GetStyleData(config);
                PrintText(ticket, serverTypeName, waitPersion, waitingWindow, styleDatas, idCardNo, cardName, avgwaittime);
                return;
            }

            // The .bmp suffix matters because PrintDiskbmpfile reads the image from disk. The
            // finally block deletes the file whether printing succeeded, was skipped by status or
            // threw.
            string tempFile = FileHelper.GetTempFile() + ".bmp";
            try
            {
                using (var img = pConfig.CreateQueueBitmap(ticket, serverTypeName, waitPersion, waitingWindow, winname, idCardNo, cardName, config, ewmaddress, avgwaittime))
                {
                    // Conversion to 1 bpp happens before the rotation and save, so the file on
                    // disk is monochrome. Both bitmaps are disposed before the native call reads
                    // the file.
                    using (var outImg = BitmapTo1Bpp(img))
                    {
                        // 必须翻转，否则打印出来的图片相反。  
                        outImg.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        outImg.Save(tempFile, ImageFormat.Bmp);
                    }
                }

                // 机器没有错误码。仅在 8 代表打印完成。
                int status = GetStatus();
                // Any other status leaves the image unprinted, and the temp file is still deleted.
                if (status == 0 || status == 8)
                {
                    // SetClean runs both before and after the job, the same bracketing used by
                    // PrintText and PrintSampleText.
                    SetClean();
                    PrintDiskbmpfile(new StringBuilder(tempFile));
                    // Feeds five lines, then cuts with mode 1, the same cut mode the text paths
                    // use.
                    PrintFeedline(5);
                    PrintCutpaper(1);
                    SetClean();
                }
            }
            finally
            {
                if (System.IO.File.Exists(tempFile))
                {
                    FileHelper.DeleteFile(tempFile);
                }
            }

        }

        /// <summary>
        /// Prints a fixed demonstration ticket with a hard-coded hall name, service, ticket number,
        /// waiting count, windows and the current time. It prints only when GetStatus returns 0.
        /// </summary>
        public void PrintSampleText()
        {
            if (GetStatus() == 0)
            {
                SetClean();
                // Alignment, text size and line spacing are sent again before every string. The
                // title uses alignment 1 at double size; body lines use alignment 0 at size 1 and
                // get their indent from leading spaces.
                SetAlignment(1);
                SetSizetext(2, 2);
                SetLinespace(80);
                PrintString(new StringBuilder("示例办事大厅"));

                SetAlignment(0);
                SetSizetext(1, 1);
                SetLinespace(50);
                PrintString(new StringBuilder("                业务：  自来水"));

                SetAlignment(0);
                SetSizetext(1, 1);
                SetLinespace(50);
                PrintString(new StringBuilder("                票号：  A001"));

                SetAlignment(0);
                SetSizetext(1, 1);
                SetLinespace(50);
                PrintString(new StringBuilder("                等待人数：  3"));

                SetAlignment(0);
                SetSizetext(1, 1);
                SetLinespace(50);
                PrintString(new StringBuilder("                业务窗口：  10、11"));
                PrintFeedline(1);

                SetAlignment(2);
                SetSizetext(1, 1);
                SetLinespace(50);
                // The timestamp is printed with alignment 2. After one feed, the single-space
                // string adds a last printed line before the cut.
                PrintString(new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                PrintFeedline(1);
                PrintString(new StringBuilder(" "));

                PrintCutpaper(1);
                SetClean();
            }
        }

        /// <summary>
        /// Prints a ticket from style JSON, a list of MsPrintStyleModel entries handled in order. A
        /// "text" entry applies its alignment, its line spacing and its font scale (used for both
        /// height and width), then prints its content. A "feedline" entry resets to alignment 0,
        /// spacing 50 and size 1, and prints an empty string as a blank line. Any other LineType is
        /// skipped. Blank style data or a non-zero status prints nothing.
        /// </summary>
        public void PrintText(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string styleData, string idCardNo, string cardName, string avgwaittime)
        {
            if (string.IsNullOrWhiteSpace(styleData))
            {
                return;
            }
            if (GetStatus() == 0)
            {
                SetClean();
                var modles = JsonHelper.DeserializeObject<List<MsPrintStyleModel>>(styleData);
                foreach (var m in modles)
                {
                    if (m.LineType.ToLower() == "text")
                    {
                        SetAlignment(m.LineAlign);
                        SetLinespace(m.LineSpace);
                        SetSizetext(m.LineFontScale, m.LineFontScale);
                        // Placeholders are replaced in this order: {T} ticket, {S} service, {P}
                        // waiting count, {W} window, {I} card number, {N} card name, {Time}
                        // current time, {AVGWAIT} average wait. For example, "No. {T}, {P} ahead"
                        // with ticket A001 and 3 waiting prints "No. A001, 3 ahead". A null value
                        // removes its placeholder, as string.Replace does with a null replacement.
                        PrintString(new StringBuilder(m.LineContent.Replace("{T}", ticket).Replace("{S}", serverTypeName).Replace("{P}", waitPersion.ToString()).Replace("{W}", waitingWindow).Replace("{I}", idCardNo).Replace("{N}", cardName).Replace("{Time}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Replace("{AVGWAIT}", avgwaittime)));
                    }
                    else if (m.LineType.ToLower() == "feedline")
                    {
                        SetAlignment(0);
                        SetLinespace(50);
                        SetSizetext(1, 1);
                        PrintString(new StringBuilder(""));
                    }
                }

                // After the last entry it sends one feed, a single-space line and cut mode 1, then
                // SetClean, matching the end of PrintSampleText.
                PrintFeedline(1);
                PrintString(new StringBuilder(" "));
                PrintCutpaper(1);
                SetClean();
            }
        }

        /// <summary>
        /// 将图片压缩为1bpp单色图片。
        /// </summary>
        /// <param name="img">原图.</param>
        /// <returns>压缩后的图片。需要用户自行释放。</returns>
        public static Bitmap BitmapTo1Bpp(Bitmap img)
        {
            // Builds a new 1 bpp indexed bitmap of the same size and writes each row straight into
            // its locked bits. The source is only read, through one GetPixel call per pixel.
            int w = img.Width;
            int h = img.Height;
            var bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);

            // Each row gets a new zeroed array of (w + 7) / 8 bytes, so bits start at 0, which the
            // default palette shows as black. A width of 590 gives 74 bytes, with the last 2 bits
            // unused.
            for (int y = 0; y < h; y++)
            {
                //1 bit per pixel，每行都要给出8的倍数长度的数组，哪怕不是8的倍数
                byte[] scan = new byte[(w + 7) / 8];
                for (int x = 0; x < w; x++)
                {
                    // A pixel with HSL brightness of at least 0.5 becomes a 1 bit, so mid-grey and
                    // lighter turn white and alpha is ignored. Bits fill from the most significant
                    // end: x = 10 sets 0x80 >> 2 = 0x20 in byte 1.
                    if (img.GetPixel(x, y).GetBrightness() >= .5)
                    {
                        // set white
                        scan[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }

                // Only scan.Length bytes are copied to the row start at Scan0 + Stride * y. Stride
                // is padded to a multiple of 4 bytes (76 for width 590), and the padding bytes are
                // not written.
                System.Runtime.InteropServices.Marshal.Copy(scan, 0, IntPtr.Add(data.Scan0, data.Stride * y), scan.Length);
            }

            // The bits are unlocked before the bitmap is returned. The source image is not
            // disposed, so the caller owns both bitmaps.
            bmp.UnlockBits(data);
            return bmp;
        }
    }
}
