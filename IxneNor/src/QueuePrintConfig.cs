/*
 * Holds a print layout (printer settings, text fields and canvas size W×H) and renders it as a
 * queue-ticket bitmap. A CreateQueueBitmap overload takes a template, either parsed by
 * GetElementData or passed in already parsed. It resets W, H and Fields, then sorts the template
 * elements into pictures, QR codes and text fields, turning each text field into a PrintField
 * filled from the call's arguments. A CreateBitmap overload then paints them onto a white canvas.
 * Because W, H, Fields and sumheight are instance state written by the builder and read by
 * CreateBitmap, calls on one instance must not overlap. The static cache stores template strings
 * by key, and GetErrorMsg turns device status codes into EErrorType names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;

namespace ixneNor
{
    /// <summary>
    /// 打印机配置信息
    /// </summary>
    public class QueuePrintConfig
    {
        /// <summary>
        /// Passed as the out argument of PrintField.GetPixelImage while fields are drawn; each
        /// value it receives becomes the second argument of the next field's call.
        /// </summary>
        private int sumheight;

        /// <summary>
        /// GetErrorMsg returns these names as strings, and its MsPrinter branch looks raw codes up
        /// in this enum by number, so the numeric values must not be renumbered.
        /// </summary>
        public enum EErrorType
        {
            STAT_INITERROR = -1,
            STAT_NOERROR = 0,
            STAT_CONNECTIONERROR = 1,
            STAT_LIBRARYNOTMATCH = 2,
            STAT_HEADOPEN = 3,
            STAT_KNIFENOTRESET = 4,
            STAT_HEADOVERHEATING = 5,
            STAT_BLACKLABELERROR = 6,
            STAT_PAPEROUT = 7,
            STAT_PAPERSHORT = 8,
            STAT_UNKNOWN = 99,
        }

        /// <summary>
        /// A process-wide template cache keyed by caller-chosen strings, safe for concurrent
        /// readers and writers.
        /// </summary>
        public static ConcurrentDictionary<string, string> QueuePrintConfigList = new ConcurrentDictionary<string, string>();

        public static bool AddConfig(string key, string config)
        {
            // This is true if the key already exists, in which case the stored value is kept and
            // the new config is ignored. It is also true if TryAdd succeeds. If another thread
            // adds the same key between the check and TryAdd, the call returns false. A null key
            // throws ArgumentNullException from the dictionary.
            return GetConfig(key) != null || QueuePrintConfigList.TryAdd(key, config);
        }

        public static string GetConfig(string key)
        {
            string config;
            // When the key is absent, TryGetValue leaves config null, so callers get null.
            QueuePrintConfigList.TryGetValue(key, out config);
            return config;
        }

        public QueuePrintConfig(int width, int height)
        {
            this.PrinterSettings = new PrinterSettings();
            this.Fields = new List<PrintField>();
            this.W = width;
            this.H = height;
        }
        public QueuePrintConfig()
        {
            this.PrinterSettings = new PrinterSettings();
            this.Fields = new List<PrintField>();
            // The parameterless constructor starts from a 640×360 canvas; the CreateQueueBitmap
            // overloads overwrite W and H from the template anyway.
            this.W = 640;
            this.H = 360;
        }
        /// <summary>
        /// 打印机参数
        /// </summary>
        public PrinterSettings PrinterSettings { get; set; }
        /// <summary>
        /// 打印字段
        /// </summary>
        public List<PrintField> Fields { get; set; }
        /// <summary>
        /// 打印宽度
        /// </summary>
        public int W { get; set; }
        /// <summary>
        /// 打印高度
        /// </summary>
        public int H { get; set; }
        /// <summary>
        /// 取得打印矩形区域，左上角坐标点为(0,0)，右下角坐标点为(W,H)
        /// </summary>
        public Rectangle R { get { return new Rectangle(0, 0, this.W, this.H); } }

        /// <summary>
        /// 解析配置文件
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static ElementData GetElementData(string config)
        {
            try
            {
                // Any parse exception is logged and swallowed, so callers must test for null
                // instead of catching.
                return ElementDataHelper.Parse(config);
            }
            catch (Exception e)
            {
                NTrace.LogError(e);
            }
            return null;
        }


        /// <summary>
        /// 判断dataProperty中是否有打印款式的标记
        /// </summary>
        /// <param name="config"></param>
        /// <returns>true:有打印级别</returns>
        public bool IsPrintText(string config)
        {
            try
            {
                // This returns true as soon as any top-level element has type "printcustomtext".
                // It returns false on a parse failure, when no element matches, or if anything
                // throws during the scan.
                ElementData data = GetElementData(config);
                if (data == null) return false;
                foreach (ElementData d in data.Elements)
                {
                    if (d["type"].Equals("printcustomtext"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// 获取打印字体的转换规则
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public string GetStyleData(string config)
        {
            try
            {
                // This returns the styleData value of the first "printcustomtext" element. It
                // returns null when parsing fails, when nothing matches, or on any exception.
                ElementData data = GetElementData(config);
                if (data == null) return null;
                foreach (ElementData d in data.Elements)
                {
                    if (d["type"].Equals("printcustomtext"))
                    {
                        return d["styleData"];
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// 根据类型，获得对应的错误状态
        /// </summary>
        /// <param name="status">错误代码</param>
        /// <returns>对应的错误状态</returns>
        public static string GetErrorMsg<T>(int status)
        {
            // T picks the device family and each branch maps that device's raw status to an
            // EErrorType name. If T matches no branch, the result stays the empty string.
            string errorMsg = "";

            if (typeof(T) == typeof(MsPrinter))
            {
                // Both 0 and 8 count as no error here. Any other value defined in EErrorType
                // returns its own name, for example 3 gives "STAT_HEADOPEN". An undefined value
                // such as 42 gives "STAT_UNKNOWN".
                if (0 == status || 8 == status)
                {
                    errorMsg = EErrorType.STAT_NOERROR.ToString();
                }
                else if (Enum.IsDefined(typeof(EErrorType), status) == false)
                {
                    errorMsg = EErrorType.STAT_UNKNOWN.ToString();
                }
                else
                {
                    errorMsg = Enum.GetName(typeof(EErrorType), status);
                }
            }
            else if (typeof(T) == typeof(TxPrinter))
            {
                // TxPrinter codes are compared with TxPrinter's own enum values, and only the
                // three matches are translated to this class's names; everything else is unknown.
                if ((int)TxPrinter.EErrorType.STAT_NOERROR == status)
                {
                    errorMsg = EErrorType.STAT_NOERROR.ToString();
                }
                else if ((int)TxPrinter.EErrorType.STAT_PAPEROUT == status)
                {
                    errorMsg = EErrorType.STAT_PAPEROUT.ToString();
                }
                else if ((int)TxPrinter.EErrorType.STAT_CONNECTIONERROR == status)
                {
                    errorMsg = EErrorType.STAT_CONNECTIONERROR.ToString();
                }
                else
                {
                    errorMsg = EErrorType.STAT_UNKNOWN.ToString();
                }
            }

            else if (typeof(T) == typeof(IxneNor.Printer.MT532Printer))
            {
                // Only 88 and 112 are recognised for this device. Any other status has no else
                // branch and returns the empty string, not STAT_UNKNOWN.
                if (88 == status)
                {
                    errorMsg = EErrorType.STAT_NOERROR.ToString();
                }
                else if (112 == status)
                {
                    errorMsg = EErrorType.STAT_PAPEROUT.ToString();
                }
            }
            else if (typeof(T) == typeof(IxneNor.Printer.WJPrinter))
            {
                // 16 and 24 both mean no error, 56 means paper out, and anything else is unknown.
                if (16 == status || 24 == status)
                {
                    errorMsg = EErrorType.STAT_NOERROR.ToString();
                }
                else if (56 == status)
                {
                    errorMsg = EErrorType.STAT_PAPEROUT.ToString();
                }
                else
                {
                    errorMsg = EErrorType.STAT_UNKNOWN.ToString();
                }
            }
            else if (typeof(T) == typeof(IxneNor.Printer.CB532Printer))
            {
                // For this device 16 maps to a connection error, 18 and 30 to no error, and 126 to
                // paper out.
                if (16 == status)
                {
                    errorMsg = EErrorType.STAT_CONNECTIONERROR.ToString();
                }
                else if (18 == status || 30 == status)
                {
                    errorMsg = EErrorType.STAT_NOERROR.ToString();
                }
                else if (126 == status)
                {
                    errorMsg = EErrorType.STAT_PAPEROUT.ToString();
                }
                else
                {
                    errorMsg = EErrorType.STAT_UNKNOWN.ToString();
                }
            }
            return errorMsg;
        }


        /// <summary>
        /// 将URL转换为Image
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Image UrlToImage(string url)
        {
            WebClient mywebclient = new WebClient();
            // The whole resource is downloaded into memory, and network or decode failures surface
            // as exceptions.
            using (var ms = new MemoryStream(mywebclient.DownloadData(url)))
            {
                using (Image image = Image.FromStream(ms))
                {
                    // A GDI+ Image loaded from a stream needs that stream to stay open. Copying it
                    // into a new Bitmap lets both the stream and the source image be disposed on
                    // return.
                    return new Bitmap(image);
                }
            }
        }
        /// <summary>
        /// 生成打印位图
        /// </summary>
        /// <param name="imageElementData">图片元素</param>
        /// <param name="ewmaddress">二维码地址</param>
        /// <param name="ewmElementData">二维码元素</param>
        /// <returns></returns>

        public Bitmap CreateBitmap(List<ElementData> imageElementData, 
            string ewmaddress, 
            List<ElementData> ewmElementData)
        {

            // Layers are drawn in order (pictures, then text fields, then QR codes), so later
            // layers paint over earlier ones where they overlap.
            Bitmap bmp = new Bitmap(this.W, this.H);
            bmp.SetResolution(120F, 120F);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawRectangle(Pens.White, this.R);
                // A new Bitmap starts fully transparent, so the fill makes uncovered areas print
                // as white.
                g.FillRectangle(Brushes.White, this.R);
                foreach (ElementData elemBase in imageElementData)
                {
                    string src = elemBase["src"];
                    // Template numbers are parsed as double using the current culture and then
                    // truncated toward zero, so "12.7" becomes 12.
                    int x = (int)Convert.ToDouble(elemBase["left"]);
                    int y = (int)Convert.ToDouble(elemBase["top"]);
                    int width = (int)Convert.ToDouble(elemBase["width"]);
                    int height = (int)Convert.ToDouble(elemBase["height"]);
                    // src holds Base64 image data; pictures with an empty src are skipped without
                    // drawing anything.
                    if (!String.IsNullOrWhiteSpace(src))
                    {
                        using (var ms = new MemoryStream(Convert.FromBase64String(src)))
                        {
                            // The picture is first scaled bicubically into a width×height bitmap
                            // and then placed at (x, y). A zero or negative width or height makes
                            // the Bitmap constructor throw.
                            using (Bitmap newbmp = new Bitmap(width, height))
                            {
                                using (Bitmap temp = new Bitmap(ms))
                                {

                                    Graphics graphics = Graphics.FromImage(newbmp);
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(temp, 0, 0, width, height);
                                    graphics.Dispose();

                                    g.DrawImage(newbmp, x, y, width, height);
                                }
                            }
                        }
                    }
                }
                // i carries the value from the previous field's GetPixelImage call: 0 for the
                // first field, and after that the sumheight written by the field before. Each
                // image is placed at the field's own X and Y.
                int i = 0;
                foreach (PrintField f in this.Fields)
                {
                    g.DrawImage(f.GetPixelImage(f.X, i, out this.sumheight), f.X, f.Y);

                    i = this.sumheight;
                    
                }

                // ewmaddress is downloaded once per QR element, so every QR element shows the same
                // image, each scaled to its own box.
                foreach (ElementData ewmElement in ewmElementData)
                {

                    Image bitmap = UrlToImage(ewmaddress);
                    //实例化一个内存流
                    MemoryStream ms = new MemoryStream();
                    //生成的Image对象保存到内存流
                    bitmap.Save(ms, ImageFormat.Png);
                    //静态创建一个btye类型的新数组
                    byte[] barray = new byte[ms.Length];
                    //流的开头搜索）
                    ms.Position = 0;
                    //将流中的内容读取到指定的字节数组中
                    ms.Read(barray, 0, (int)ms.Length);
                    //关闭流
                    ms.Close();
                    string ewmimgsrc = Convert.ToBase64String(barray);
                    int x = (int)Convert.ToDouble(ewmElement["left"]);
                    int y = (int)Convert.ToDouble(ewmElement["top"]);
                    int width = (int)Convert.ToDouble(ewmElement["width"]);
                    int height = (int)Convert.ToDouble(ewmElement["height"]);

                    // The Base64 string is non-empty whenever PNG encoding produced bytes, so in
                    // practice this branch always runs.
                    if (!String.IsNullOrWhiteSpace(ewmimgsrc))
                    {
                        using (var ewmStream = new MemoryStream(Convert.FromBase64String(ewmimgsrc)))
                        {
                            using (Bitmap newbmp = new Bitmap(width, height))
                            {
                                using (Bitmap temp = new Bitmap(ewmStream))
                                {

                                    Graphics graphics = Graphics.FromImage(newbmp);
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(temp, 0, 0, width, height);
                                    graphics.Dispose();

                                    g.DrawImage(newbmp, x, y, width, height);
                                }
                            }
                        }
                    }
                }
            }
            return bmp;

        }

        /// <summary>
        /// This variant lets the caller choose the DPI and has no QR layer. Picture handling is
        /// identical to the first overload.
        /// </summary>
        public Bitmap CreateBitmap(List<ElementData> imageElementData, float xDpi, float yDpi)
        {
            Bitmap bmp = new Bitmap(this.W, this.H);
            bmp.SetResolution(xDpi, yDpi);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawRectangle(Pens.White, this.R);
                g.FillRectangle(Brushes.White, this.R);
                //绘制图片
                foreach (ElementData elemBase in imageElementData)
                {
                    string src = elemBase["src"];
                    int x = (int)Convert.ToDouble(elemBase["left"]);
                    int y = (int)Convert.ToDouble(elemBase["top"]);
                    int width = (int)Convert.ToDouble(elemBase["width"]);
                    int height = (int)Convert.ToDouble(elemBase["height"]);
                    if (!String.IsNullOrWhiteSpace(src))
                    {
                        using (var ms = new MemoryStream(Convert.FromBase64String(src)))
                        {
                            using (Bitmap newbmp = new Bitmap(width, height))
                            {
                                using (Bitmap temp = new Bitmap(ms))
                                {
                                    Graphics graphics = Graphics.FromImage(newbmp);
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(temp, 0, 0, width, height);
                                    graphics.Dispose();

                                    g.DrawImage(newbmp, x, y, width, height);
                                }
                            }
                        }
                    }
                }
                int count = 0;
                // sumheight is reset to 0 here, so this variant starts its field sequence from 0.
                sumheight = 0;
                //绘制字段、
                foreach (PrintField f in this.Fields)
                {
                    g.DrawImage(f.GetPixelImage(f.X, count, out this.sumheight), f.X, f.Y);
                    count = this.sumheight;
                }
            }
            return bmp;
        }

        /// <summary>
        /// 换行输出
        /// </summary>
        /// <param name="graphic"></param>
        /// <param name="font"></param>
        /// <param name="text"></param>
        /// <param name="recangle"></param>
        private void DrawStringWrap(Graphics graphic, Font font, string text, Rectangle recangle)
        {
            // The text is split into rows no wider than the rectangle. One row's height comes from
            // measuring a sample string and rounding up.
            List<string> temp = GetStringRows(graphic, font, text, recangle.Width);
            int fontheight = (int)Math.Ceiling(graphic.MeasureString("测试", font).Height);
            // Only as many rows as fit the height are drawn. For example, a height of 100 with a
            // row height of 22 fits 4 rows, so 6 rows of text are cut to 4, and the block starts
            // at (100 − 88) / 2 = 6 to centre it vertically.
            int rowcount = recangle.Height / fontheight;
            rowcount = rowcount < temp.Count ? rowcount : temp.Count;
            int firstRowTop = (recangle.Height - fontheight * rowcount) / 2;
            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Near;
            strFormat.LineAlignment = StringAlignment.Center;
            for (int i = 0; i < rowcount; i++)
            {
                Rectangle realRec = new Rectangle(recangle.Left, firstRowTop + fontheight * (i), recangle.Width, fontheight);
                graphic.DrawString(temp[i], font, new SolidBrush(Color.Black), realRec, strFormat);
            }
        }

        private List<string> GetStringRows(Graphics graphic, Font font, string text, int width)
        {
            // The loop scans one character at a time and measures the growing row from startIndex
            // to i. When the row gets too wide, it closes the row just before i. The last
            // character always closes the remaining text as the final row.
            int startIndex = 0;
            int finalStart = 0;
            int length = text.Length;
            List<string> ret = new List<string>();
            for (int i = 0; i < length; i++)
            {
                finalStart = i;
                if (i == length - 1)
                {
                    ret.Add(text.Substring(startIndex));
                    continue;
                }
                if (finalStart + 1 < text.Length && text.Substring(finalStart, 2) == "\\r\\n")
                {
                    ret.Add(text.Substring(startIndex, finalStart - startIndex));
                    finalStart = i = i + 2;
                    startIndex = finalStart;
                }
                else if (graphic.MeasureString(text.Substring(startIndex, finalStart - startIndex + 1), font).Width > width)
                {
                    ret.Add(text.Substring(startIndex, finalStart - startIndex));
                    startIndex = finalStart;
                }

            }
            return ret;
        }

        /// <summary>
        /// 对象转换为XML字符串
        /// </summary>
        /// <returns></returns>
        public String SaveToXML()
        {
            return XmlHelper.GetOuterXml(this);
        }

        /// <summary>
        /// 对象赋值
        /// </summary>
        /// <param name="xmlstring"></param>
        public void LoadFromFile(string xmlstring)
        {
            // The argument is XML text, not a path. It is parsed into a new instance and then
            // Fields, W, H and PrinterSettings are copied onto this one.
            QueuePrintConfig config = XmlHelper.FromOuterXml<QueuePrintConfig>(xmlstring);
            this.Fields = config.Fields;
            this.W = config.W;
            this.H = config.H;
            this.PrinterSettings = config.PrinterSettings;

        }

        /// <summary>
        /// 生成打印控件
        /// </summary>
        /// <param name="ticket">队列号</param>
        /// <param name="serverTypeName">服务类型</param>
        /// <param name="waitPersion">等待人数</param>
        /// <param name="waitingWindow">等待窗口</param>
        /// <param name="config">模板数据</param>
        /// <returns>位图</returns>
        public Bitmap CreateQueueBitmap(string ticket, 
            string serverTypeName, 
            int waitPersion, 
            string waitingWindow, 
            string winname, 
            string idCardNo, 
            string cardName,
            string config,
            string ewmaddress,
            string avgwaittime)
        {
            // Returns null when the template cannot be parsed. Otherwise the canvas size starts
            // from the template root's width and height and grows with the text fields below.
            ElementData data = GetElementData(config);
            if (data == null)
                return null;
            this.W = (int)Convert.ToDouble(data["width"]);
            this.H = (int)Convert.ToDouble(data["height"]);
            this.Fields = new List<PrintField>();
            List<ElementData> imageElements = new List<ElementData>();
            List<ElementData> ewmElements = new List<ElementData>();
            // This exchange sort puts the parsed elements in ascending "top" order, in place. For
            // example, tops 50, 10, 30 become 10, 50, 30 and then 10, 30, 50. The order matters
            // because the wy offset below moves only fields that come later.
            for (int ii = 0; ii < data.Elements.Count - 1; ii++)
            {
                for (int jj = ii + 1; jj < data.Elements.Count; jj++)
                {
                    if (Convert.ToDouble(data.Elements[ii]["top"]) > Convert.ToDouble(data.Elements[jj]["top"]))
                    {
                        ElementData temp = data.Elements[ii];
                        data.Elements[ii] = data.Elements[jj];
                        data.Elements[jj] = temp;
                    }
                }
            }
            // wy adds up the positive heights that ResetWH returned for text fields already
            // processed. Each later field's Y is pushed down by that sum. For example, if a field
            // at top 20 returns 30, the next field at top 60 is placed at 90.
            int wy = 0;//打印文字时图片的高度之和
            foreach (ElementData d in data.Elements)
            {
                
                string type = d["type"];
                // "printpicture" goes to the picture layer, "orcode" goes to the QR layer, and
                // every other type becomes a text field.
                if (type.Equals("printpicture"))
                {
                    imageElements.Add(d);
                }
                else if (type.Equals("orcode"))
                {
                    ewmElements.Add(d);
                }
                    
                else
                {
                    PrintField f = new PrintField();
                    f.FontName = d["fontName"];
                    f.FontSize = Convert.ToInt32(d["fontSize"]);
                    f.X = (int)Convert.ToDouble(d["left"]);
                    f.Y = (int)Convert.ToDouble(d["top"]) + wy;
                    bool b = false;
                    bool.TryParse(d["bold"], out b);
                    bool i = false;
                    bool.TryParse(d["italic"], out i);
                    bool u = false;
                    bool.TryParse(d["underline"], out u);
                    f.Bold = b;
                    f.Italic = i;
                    f.Underline = u;
                    // A type not listed leaves Watermark at PrintField's default. "printtime"
                    // formats the current time with the element's timeStyle pattern.
                    switch (type)
                    {
                        case "printtext":
                            f.Watermark = d["text"];
                            break;
                        case "printticket":
                            f.Watermark = ticket;
                            break;
                        case "printservertype":
                            f.Watermark = serverTypeName;
                            break;
                        case "printwaiting":
                            f.Watermark = waitPersion.ToString();
                            break;
                        case "printwaitwin":
                            f.Watermark = waitingWindow;
                            break;
                        case "printwaitnumber":
                            f.Watermark = winname;
                            break;
                        case "idnumber":
                            f.Watermark = idCardNo;
                            break;
                        case "name":
                            f.Watermark = cardName;
                            break;
                        case "printtime":
                            f.Watermark = DateTime.Now.ToString(d["timeStyle"]);
                            break;
                         case "avgwaitingtime":
                            f.Watermark = avgwaittime;
                            break;
                    }
                    // Only positive heights shift later fields, but H grows by the count whatever
                    // its sign.
                    int count = f.ResetWH(f.X, 0);//打印高度
                    if (count > 0)
                    {
                        wy += count;
                    }

                    this.H += count;

                    this.Fields.Add(f);
                }
            }
            // Every QR element is rendered from the same ewmaddress.
            return CreateBitmap(imageElements, ewmaddress,ewmElements);
        }

        /// <summary>
        /// This variant takes an already parsed template and keeps the template order. It does not
        /// shift Y or grow H, fills only six field types, and ignores the height from ResetWH.
        /// </summary>
        public Bitmap CreateQueueBitmap(string ticket, string serverTypeName, int waitPersion, string waitingWindow, ElementData data)
        {

            if (data == null)
                return null;
            this.W = (int)Convert.ToDouble(data["width"]);
            this.H = (int)Convert.ToDouble(data["height"]);
            this.Fields = new List<PrintField>();
            //绘制的所有图片
            List<ElementData> imageElements = new List<ElementData>();
            foreach (ElementData d in data.Elements)
            {
                string type = d["type"];
                if (type.Equals("printpicture"))
                {
                    imageElements.Add(d);
                }
                else
                {
                    PrintField f = new PrintField();
                    f.FontName = d["fontName"];
                    f.FontSize = Convert.ToInt32(d["fontSize"]);
                    f.X = (int)Convert.ToDouble(d["left"]);
                    f.Y = (int)Convert.ToDouble(d["top"]);
                    bool b = false;
                    bool.TryParse(d["bold"], out b);
                    bool i = false;
                    bool.TryParse(d["italic"], out i);
                    bool u = false;
                    bool.TryParse(d["underline"], out u);
                    f.Bold = b;
                    f.Italic = i;
                    f.Underline = u;
                    if (type.Equals("printtext"))
                    {
                        f.Watermark = d["text"];
                    }
                    else if (type.Equals("printticket"))
                    {
                        f.Watermark = ticket;
                    }
                    else if (type.Equals("printservertype"))
                    {
                        f.Watermark = serverTypeName;
                    }
                    else if (type.Equals("printwaiting"))
                    {
                        f.Watermark = waitPersion.ToString();
                    }
                    else if (type.Equals("printwaitwin"))
                    {
                        f.Watermark = waitingWindow;
                    }
                    else if (type.Equals("printtime"))
                    {
                        f.Watermark = DateTime.Now.ToString(d["timeStyle"]);
                    }
                    //计算字体的宽高
                    f.ResetWH(f.X, 0);
                    this.Fields.Add(f);
                }
            }
            // The empty QR list means UrlToImage is never called, so the empty address is never
            // used.
            return CreateBitmap(imageElements,"", new List<ElementData>());
        }


        /// <summary>
        /// This variant parses the config like the full overload but fills fields like the
        /// ElementData variant. It renders at the caller's DPI through the second CreateBitmap.
        /// </summary>
        public Bitmap CreateQueueBitmap(string ticket, string serverTypeName, int waitPersion, string waitingWindow, float xDpi, float yDpi, string config)
        {
            ElementData data = GetElementData(config);
            if (data == null)
                return null;
            this.W = (int)Convert.ToDouble(data["width"]);
            this.H = (int)Convert.ToDouble(data["height"]);
            this.Fields = new List<PrintField>();
            List<ElementData> imageElements = new List<ElementData>();
            foreach (ElementData d in data.Elements)
            {
                string type = d["type"];
                if (type.Equals("printpicture"))
                {
                    imageElements.Add(d);
                }
                else
                {
                    PrintField f = new PrintField();
                    f.FontName = d["fontName"];
                    f.FontSize = Convert.ToInt32(d["fontSize"]);
                    f.X = (int)Convert.ToDouble(d["left"]);
                    f.Y = (int)Convert.ToDouble(d["top"]);
                    bool b = false;
                    bool.TryParse(d["bold"], out b);
                    bool i = false;
                    bool.TryParse(d["italic"], out i);
                    bool u = false;
                    bool.TryParse(d["underline"], out u);
                    f.Bold = b;
                    f.Italic = i;
                    f.Underline = u;
                    if (type.Equals("printtext"))
                    {
                        f.Watermark = d["text"];
                    }
                    else if (type.Equals("printticket"))
                    {
                        f.Watermark = ticket;
                    }
                    else if (type.Equals("printservertype"))
                    {
                        f.Watermark = serverTypeName;
                    }
                    else if (type.Equals("printwaiting"))
                    {
                        f.Watermark = waitPersion.ToString();
                    }
                    else if (type.Equals("printwaitwin"))
                    {
                        f.Watermark = waitingWindow;
                    }
                    else if (type.Equals("printtime"))
                    {
                        f.Watermark = DateTime.Now.ToString(d["timeStyle"]);
                    }
                    //计算字体的宽高
                    f.ResetWH(f.X, 0);
                    this.Fields.Add(f);
                }
            }
            return CreateBitmap(imageElements, xDpi, yDpi);
        }
    }


}
