/*
 * Drives a thermal ticket printer through the txAPI wrapper: InitPrinter opens a long-lived
 * connection in api, which CanBeUsed, GetPrinterStatus, PrintSample and ClosePrinter then reuse,
 * so InitPrinter must run first and ClosePrinter last. Print stands apart and opens, uses and
 * closes its own txAPI instance on each call. Both print paths render the ticket to a temporary
 * PNG through QueuePrintConfig, send it as an image, feed 30 lines and cut, then delete the file
 * in a finally block. The three mode properties map the integer settings to library enums and
 * throw ExSys on unmapped values.
 */
using System;
using ixneNor;
using nyTXPrint;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;

namespace IxneNor
{
    /// <summary>
    /// 基于ixneNor接口的高新打印机实现
    /// </summary>
    public class GainschaPrinter : IPrinter
    {
        /// <summary>
        /// Builds the ticket bitmaps for both print paths; it is created once in the constructor.
        /// </summary>
        private QueuePrintConfig pConfig;
        /// <summary>
        /// Connection created by InitPrinter and released by ClosePrinter; it stays null until
        /// InitPrinter runs, so every method that uses it needs that call first.
        /// </summary>
        private txAPI api;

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
        /// Holds the last successfully parsed element data; GetElementData overwrites it only when
        /// a parse succeeds, so a blank or unparsable config leaves the previous value in place.
        /// </summary>
        private ElementData _elementData;

        /// <summary>
        /// 打印机类型转换
        /// </summary>
        /// <value>The connect mode.</value>
        public TxTypeMode ConnectMode
        {
            get
            {
                // Only 1, 2 and 3 map to a mode; with the constructor default of 1 the connection
                // is COM, and any other value, such as 0, throws ExSys carrying that value.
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
                // 0 maps to a full cut and 1, the constructor default, to a partial cut; any other
                // value throws.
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
                // 0, the default, maps to centimetres and 1 to inches; any other value throws.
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

        public GainschaPrinter()
        {
            // Defaults are a COM connection, a partial cut, centimetre units, and feed values of 5
            // and 140, which PrintSample later overwrites.
            pConfig = new QueuePrintConfig();
            ConnectType = 1;
            CutType = 1;
            UnitType = 0;
            PreFeed = 5;
            Feed = 140;
        }

        /// <summary>
        /// 初始化打印机。
        /// </summary>
        /// <returns></returns>
        public bool InitPrinter()
        {
            // txAPI is given the assembly folder with a trailing backslash, so a folder such as
            // bin becomes bin\ before the wrapper is built.
            string fPath = FileHelper.AssemblyFolder;
            if (!fPath.EndsWith("\\")) fPath = fPath + "\\";
            api = new txAPI(fPath);
            // ConnectMode is evaluated here, so an unmapped ConnectType throws ExSys after api has
            // been created; every path that does not throw returns true.
            api.nyTxOpenPrinter(ConnectMode);
            return true;
        }

        public bool ClosePrinter()
        {
            // Requires a prior InitPrinter; the close is sent before Dispose releases the wrapper.
            api.nyTxClosePrinter();
            api.Dispose();
            return true;
        }

        public bool CanBeUsed()
        {
            // Ready means the raw status equals STAT_NOERROR from the nested enum; any other code,
            // including STAT_PAPEROUT, gives false.
            return (api.nyTxGetStatus() == (int)EErrorType.STAT_NOERROR);
        }

        public int GetPrinterStatus()
        {
            return api.nyTxGetStatus();
        }

        /// <summary>
        /// nyTx80Prn: Parse Printer Error
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public string ParsePrintError(int status)
        {
            // Returns an empty string for every status.
            return "";
        }


        /// <summary>
        /// 打印票据：设计时使用！
        /// </summary>
        /// <param name="config"></param>
        public void Print(string config)
        {
            string tmpFile = FileHelper.GetTempFile() + ".png";
            string fPath = FileHelper.AssemblyFolder;
            if (!fPath.EndsWith("\\")) fPath = fPath + "\\";
            // A dedicated wrapper, independent of the api field, so Print works without
            // InitPrinter; the finally block closes and disposes it even when rendering or
            // printing throws.
            txAPI seperatePrinter = new txAPI(fPath);
            try
            {
                //打印
                GetElementData(config);
                //gen Image
                using (var bitmap = pConfig.CreateQueueBitmap("A001", "身份证办理", 1, "1,2,3", "", "", "", config, "", ""))
                {
                    bitmap.Save(tmpFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                // The device is opened only after the image file has been saved, so if rendering
                // throws, no open is attempted.
                seperatePrinter.nyTxOpenPrinter(ConnectMode);
                int status = seperatePrinter.nyTxGetStatus();
                ParsePrintError(status);
                // Init and font reset put the printer in a known state before the unit type,
                // image, 30-line feed and cut are sent, in that order.
                seperatePrinter.nyTxInit();
                seperatePrinter.nyTxResetFont();

                // UnitType and CutType go out as raw integers rather than through UnitMode and
                // CutMode, so these calls do not throw on unmapped values.
                seperatePrinter.nyTxDoFunction(TxFunType.nyTX_BASE_UNIT_TYPE, UnitType, 0);
                seperatePrinter.nyTxPrintImage(tmpFile);
                seperatePrinter.nyTxDoFunction(TxFunType.nyTX_BASE_FEED_LINES, 30, 0);
                seperatePrinter.nyTxDoFunction(TxFunType.nyTX_BASE_CUT, CutType, 0);
            }
            finally
            {
                // Deletes the temporary image whether or not printing succeeded; the existence
                // check covers a failure that happens before the file is saved.
                if (System.IO.File.Exists(tmpFile))
                {
                    FileHelper.DeleteFile(tmpFile);
                }
                seperatePrinter.nyTxClosePrinter();
                seperatePrinter.Dispose();
            }
            return;
        }

        /// <summary>
        /// 试打印：使用图片！
        /// </summary>
        /// <param name="ticket"></param>
        public void PrintSample(string ticket,int waitPersion)
        {

        }

        /// <summary>
        /// 试打印：使用图片！
        /// </summary>
        /// <param name="ticket"></param>
        public void PrintSample(string ticket, string serverTypeName, int waitPersion, string waitingWindow, string winname, string idCardNo, string cardName, string config, string ewmaddress, string avgwaittime)
        {
            // Nothing is printed for an empty ticket number or a waiting count of zero.
            if (string.IsNullOrEmpty(ticket))
            {
                return;
            }

            // 小票不打印排队信息则不再打印小票
            if (waitPersion==0)
            {
                return;
            }

            string tmpFile = FileHelper.GetTempFile() + ".png";
            // These overwrites persist on the instance for later callers.
            PreFeed = 0;
            Feed = 160;
            try
            {
                //gen Image
                var eData = GetElementData(config);
                // Uses the overload that takes parsed element data, which is null when config is
                // blank or fails to parse.
                using (var bitmap = pConfig.CreateQueueBitmap(ticket, serverTypeName, waitPersion, waitingWindow, eData))
                {
                    bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                    bitmap.Save(tmpFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                //打印

                api.nyTxInit();
                // Uses the shared api connection, so InitPrinter must have run earlier; unlike
                // Print, no status is read first.
                api.nyTxResetFont();

                api.nyTxDoFunction(TxFunType.nyTX_BASE_UNIT_TYPE, UnitType, 0);
                api.nyTxPrintImage(tmpFile);
                api.nyTxDoFunction(TxFunType.nyTX_BASE_FEED_LINES, 30, 0);
                api.nyTxDoFunction(TxFunType.nyTX_BASE_CUT, CutType, 0);
            }
            finally
            {
                // Removes the temporary PNG even when rendering or printing threw.
                if (System.IO.File.Exists(tmpFile))
                {
                    FileHelper.DeleteFile(tmpFile);
                }
            }
            return;
        }



        /// <summary>
        /// 打印机状态类型
        /// </summary>
        public enum EErrorType
        {
            /// <summary>
            /// 状态类型未知
            /// </summary>
            STAT_UNKNOWN = -1,

            /// <summary>
            /// 打印机联机，不缺纸。
            /// </summary>
            STAT_NOERROR = 0x18,

            /// <summary>
            /// 打印机脱线
            /// </summary>
            STAT_CONNECTIONERROR = 0x90,

            /// <summary>
            /// 打印机缺纸
            /// </summary>
            STAT_PAPEROUT = 0x30,
        }

        

        /// <summary>
        /// Returns null for null, empty or whitespace config without touching _elementData; a parse
        /// exception is logged through NTrace and also yields null instead of propagating.
        /// </summary>
        private ElementData GetElementData(string config)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(config))
                {
                    return null;
                }
                _elementData = ElementDataHelper.Parse(config);
                return _elementData;
            }
            catch (Exception ex)
            {
                NTrace.LogError(ex);
            }
            return null;
        }

    }
}
