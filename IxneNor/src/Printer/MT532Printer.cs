/*
 * Drives a thermal ticket printer through functions imported from Tx80PrnMod.dll. None of those
 * functions takes a handle, so the connection is state held by the library: InitPrinter must open
 * it before the other calls, and ClosePrinter ends it. PrintSample either prints styled text lines
 * from a JSON layout or renders the ticket to a temporary PNG and prints that as an image,
 * choosing by the config. Both paths wrap the content in feed and cut commands driven by PreFeed,
 * Feed and CutType, and the image path rewrites PreFeed and Feed on the instance, which changes
 * later text prints.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ixneNor;
using nyTXPrint;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;

namespace IxneNor.Printer
{
    /// <summary>
    /// 珠海铭泰的热敏打印机，型号为TP531-3A
    /// </summary>
    public class MT532Printer : IPrinter
    {
        /// <summary>
        /// Supplies the text-or-image decision, the style data and the rendered bitmap.
        /// </summary>
        private QueuePrintConfig pConfig;

        /// <summary>
        /// P/Invoke bindings to Tx80PrnMod.dll; TxOpenPrinter takes a connection type and a device
        /// index, and the later calls act on the connection the library holds.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static bool TxOpenPrinter(int type, int idx);

        /// <summary>
        /// Returned as IntPtr; callers cast it to int or compare it with an IntPtr status value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static IntPtr TxGetStatus();

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static int TxGetStatus2();

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxClosePrinter();

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxInit();

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxOutputString(string strTmp);

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxNewline();

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxOutputStringLn(string strTmp);

        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxResetFont();

        //打印本地位图	
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public extern static bool TxPrintImage(string path);

        //串口相关设置
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxSetupSerial(int attr);

        //打印条码
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public extern static bool TxPrintBarcode(int type, ref byte strTmp);

        /// <summary>
        /// Generic command entry point taking a TxFunType value cast to int plus two parameters; it
        /// is used below for feeds, alignment, line spacing, character size, unit type and cut.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Tx80PrnMod.dll")]
        public extern static void TxDoFunction(int func, int param1, int param2);


        /// <summary>
        /// 打印机类型
        /// </summary>
        public int ConnectType { get; set; }
        /// <summary>
        /// 打印机切纸方式
        /// </summary>
        public int CutType { get; set; }
        /// <summary>
        /// 打印机单位类型
        /// </summary>
        public int UnitType { get; set; }
        /// <summary>
        /// 预进纸
        /// </summary>
        public int PreFeed { get; set; }
        /// <summary>
        /// 走纸长度
        /// </summary>
        public int Feed { get; set; }

        /// <summary>
        /// Defaults are connection type 1, a partial cut, centimetre units, a pre-feed of 5 and a
        /// feed of 140; the image path of PrintSample replaces the last two with 0 and 160.
        /// </summary>
        public MT532Printer()
        {
            this.pConfig=new QueuePrintConfig();
            ConnectType = 1;
            CutType = 1;
            UnitType = 0;
            PreFeed = 5;
            Feed = 140;
        }

        /// <summary>
        /// 打印机类型转换
        /// </summary>
        /// <value>The connect mode.</value>
        public TxTypeMode ConnectMode
        {
            get
            {
                // 1 maps to COM, 2 to the driver mode marked USB and 3 to network; any other value
                // throws ExSys carrying that value.
                switch (ConnectType)
                {
                    case 1:
                        return TxTypeMode.nyTX_TYPE_COM;
                    case 2:
                        return TxTypeMode.nyTX_TYPE_PDRV; //USB
                    case 3:
                        return TxTypeMode.nyTX_TYPE_NET;
                    default:
                        throw new ExSys("Unknow your connect type.{0}", ConnectType);
                }
            }
        }

        /// <summary>
        /// 切纸类型转换
        /// </summary>
        /// <value>The cut mode.</value>
        public TxCut CutMode
        {
            get
            {
                switch (CutType)
                {
                    case 0:
                        return TxCut.nyTX_CUT_FULL;
                    case 1:
                        return TxCut.nyTX_CUT_PART;
                    default:
                        throw new ExSys("Unknow your cut type.{0}", CutType);
                }
            }
        }

        /// <summary>
        /// 单位类型转换
        /// </summary>
        /// <value>The unit mode.</value>
        public TxUnitType UnitMode
        {
            get
            {
                // 0 maps to centimetres and 1 to inches; any other value throws.
                switch (UnitType)
                {
                    case 0:
                        return TxUnitType.nyUNIT_CM;
                    case 1:
                        return TxUnitType.nyUNIT_INCH;
                    default:
                        throw new ExSys("Unknow your unit type.{0}", UnitType);
                }
            }
        }


        public bool InitPrinter()
        {
            // Tries device indices 0 to 15 with type 1 and stops at the first one that opens; true
            // is returned even when none opens, so CanBeUsed is how a caller learns whether a
            // printer was reached.
            for (int i = 0; i < 16; i++)
            {
                if (TxOpenPrinter(1, i)) //0:COM,1:USB
                {
                    break;
                }
            }
            return true;
        }

        public bool ClosePrinter()
        {
            // Closes the connection held by the library; it returns true on every call.
            TxClosePrinter();
            return true;
        }

        public bool CanBeUsed()
        {
            // Usable only when the raw status equals 0x58, which is 88 in decimal; PrintText also
            // accepts 0.
            return (TxGetStatus()==(IntPtr)0x58);
        }

        public int GetPrinterStatus()
        {
            return (int)TxGetStatus();
        }

        /// <summary>
        /// nyTx80Prn: Parse Printer Error
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public string ParsePrintError(int status)
        {
            // Maps 8 to an empty string, 16, 32 and 128 to fixed messages, and any other code to a
            // four-digit hex form, so 64 yields 未知错误(0040).
            if (status == 8)
            {
                return "";
            }
            else if (status == 16)
            {
                return "处于联机状态";
            }
            else if (status == 32)
            {
                return "缺纸";
            }
            else if (status == 128)
            {
                return "繁忙";
            }
            else
            {
                return String.Format("未知错误({0:X4})",status);
            }
        }

        /// <summary>
        /// 打印票据
        /// </summary>
        public void PrintText(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string styleData, string idCardNo, string cardName, string avgwaittime)
        {
            // Prints nothing when styleData is blank or the status is neither 0 nor 88.
            if (string.IsNullOrWhiteSpace(styleData))
            {
                return;
            }

            int iStatus = (int)TxGetStatus();
            if (iStatus == 0 || iStatus == 88)
            {
                // Font reset, then a pre-feed of PreFeed lines, then one output line per style
                // entry; entries whose LineType is neither text nor feedline are skipped.
                TxResetFont();
                var styles = JsonHelper.DeserializeObject<List<MsPrintStyleModel>>(styleData);
                TxDoFunction((int)TxFunType.nyTX_BASE_FEED_LINES, PreFeed, 0);
                foreach (var style in styles)
                {
                    if (style.LineType.ToLower() == "text")
                    {
                        TxDoFunction((int)TxFunType.nyTX_BASE_ALIGNMENT, style.LineAlign, 0);
                        TxDoFunction((int)TxFunType.nyTX_BASE_LINE_SPACE, style.LineSpace, 0);
                        // The single LineFontScale sets both character width and height.
                        TxDoFunction((int)TxFunType.nyTX_BASE_CHAR_SIZE, style.LineFontScale, style.LineFontScale);

                        // Replaces {T}, {S}, {P}, {W}, {I}, {N}, {Time} (current local time as
                        // yyyy-MM-dd HH:mm:ss) and {AVGWAIT}, in that order; TxOutputStringLn then
                        // ends the line, so ticket A001 in "No. {T}" prints "No. A001".
                        var sb = new StringBuilder(style.LineContent.
                            Replace("{T}", ticket)
                            .Replace("{S}", serverTypeName)
                            .Replace("{P}", waitPersion.ToString())
                            .Replace("{W}", waitingWindow)
                            .Replace("{I}", idCardNo)
                            .Replace("{N}", cardName)
                            .Replace("{Time}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                            .Replace("{AVGWAIT}", avgwaittime));
                        TxOutputStringLn(sb.ToString());
                    }
                    else if (style.LineType.ToLower() == "feedline")
                    {
                        // A feedline entry sets alignment 0, spacing 50 and size 1 by 1, then
                        // emits an empty line.
                        TxDoFunction((int)TxFunType.nyTX_BASE_ALIGNMENT, 0, 0);
                        TxDoFunction((int)TxFunType.nyTX_BASE_LINE_SPACE, 50, 0);
                        TxDoFunction((int)TxFunType.nyTX_BASE_CHAR_SIZE, 1, 1);
                        TxOutputStringLn("");
                    }
                }
                // The post-feed uses Feed, which is 140 from the constructor or 160 once the image
                // path has run; CutType is passed raw, not through CutMode.
                TxDoFunction((int)TxFunType.nyTX_BASE_FEED_LINES, Feed, 0);
                TxDoFunction((int)TxFunType.nyTX_BASE_CUT, CutType, 0);
                // The closing font reset leaves the defaults in place for the next job.
                TxResetFont();
            }
        }

        /// <summary>
        /// 打印票据
        /// </summary>
        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname, string idCardNo, string cardName, string config, string ewmaddress, string avgwaittime)
        {
            // An empty ticket prints nothing.
            if (string.IsNullOrEmpty(ticket))
            {
                return;
            }

            // 小票不打印排队信息则不再打印小票
            if (waitPersion==0)
            {
                return;
            }

            // Text mode returns before PreFeed and Feed are rewritten, so it keeps whatever values
            // they already hold.
            if (pConfig.IsPrintText(config))
            {
                string styleData = pConfig.GetStyleData(config);
                PrintText(ticket, serverTypeName, waitPersion, waitingWindow, styleData, idCardNo, cardName, avgwaittime);
                return;
            } 
            
            string tmpFile = FileHelper.GetTempFile() + ".png";
            // These values persist: after one image print, later text prints pre-feed 0 lines and
            // post-feed 160 instead of 5 and 140.
            PreFeed = 0;
            Feed = 160;
            try
            {
                //gen Image
                using (var bitmap = pConfig.CreateQueueBitmap(ticket, serverTypeName, waitPersion, waitingWindow, winname, idCardNo, cardName, config, ewmaddress, avgwaittime))
                {
                    // The rendered bitmap is rotated 180 degrees and saved as PNG, because
                    // TxPrintImage reads the file by path.
                    bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                    bitmap.Save(tmpFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                //打印
                TxInit();
                // Init and font reset come first, then the unit type, pre-feed, image, post-feed
                // and cut, in that order; unlike PrintText, no status is checked before sending.
                TxResetFont();
                TxDoFunction((int)TxFunType.nyTX_BASE_UNIT_TYPE, UnitType, 0);
                TxDoFunction((int)TxFunType.nyTX_BASE_FEED_LINES, PreFeed, 0);
                TxPrintImage(tmpFile);
                TxDoFunction((int)TxFunType.nyTX_BASE_FEED_LINES, Feed, 0);
                TxDoFunction((int)TxFunType.nyTX_BASE_CUT, CutType, 0);
            }
            finally
            {
                // Removes the temporary PNG whether or not printing threw.
                if (System.IO.File.Exists(tmpFile))
                {
                    FileHelper.DeleteFile(tmpFile);
                }
            }
            return;
        }

    }
}
