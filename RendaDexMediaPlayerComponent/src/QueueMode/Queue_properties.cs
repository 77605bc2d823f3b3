/*
 * Holds the queue-display layout settings and turns them into WPF inline markup. Queue_properties
 * carries one qBlock for each display state (call, free, pause, work, wait) plus display options,
 * and it round-trips itself through JSON files; its static Create_ methods build default blocks. A
 * qBlock is an ordered list of qWord. Its ToRunForWPF_ methods join each word's Run element after
 * replacing placeholders such as {ticket}, {window}, {winName}, {name} and {number} with
 * XML-escaped values. The Zonghe and ChangeColor variants first center those values in fixed
 * widths, counting characters above U+00FF as two columns.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;


namespace QueueMode
{
    public class Queue_properties
    {
        /// <summary>
        /// Starts with no blocks, so IsCall is false until Call is set or parsed. The background
        /// defaults to white, MaxCallShowCount and IsQuery to 1, and InsertStart to true.
        /// </summary>
        public Queue_properties()
        {
            Call = null;
            Free = null;
            Pause = null;
            Work = null;
            Wait = null;
            BackgroundColor = "#ffffff";
            MaxCallShowCount = 1;
            IsQuery = 1;
            InsertStart = true;
        }

        /// <summary>
        /// 呼叫排版
        /// </summary>
        public qBlock Call { get; set; }

        /// <summary>
        /// 空闲的排版
        /// </summary>
        public qBlock Free { get; set; }

        /// <summary>
        /// 暂停的排版
        /// </summary>
        public qBlock Pause { get; set; }

        /// <summary>
        /// 占用的排版
        /// </summary>
        public qBlock Work { get; set; }

        /// <summary>
        /// 等待的排版
        /// </summary>
        public qBlock Wait { get; set; }

        public int IsQuery { get; set; }

        public string BackgroundColor { get; set; }
        public int MaxCallShowCount { get; set; }
        public bool InsertStart { get; set; }

        /// <summary>
        /// 是否是呼叫模式
        /// </summary>
        public bool IsCall
        {
            // True exactly when a Call block is present; the other four blocks don't affect it.
            get { return this.Call != null; }
        }

        /// <summary>
        /// 将自己写入指定文件
        /// </summary>
        /// <param name="path"></param>
        public void SaveToPath(string path)
        {
            // Serializes this object to JSON through JsonHelper, including every block and its
            // words.
            string txt = JsonHelper.SerializeObject(this, false);
            // The old file is removed first because File.AppendAllText would otherwise add the new
            // JSON after the previous contents; AppendAllText then creates the file anew.
            FileHelper.DeleteFile(path);
            File.AppendAllText(path, txt, Encoding.UTF8);
        }

        /// <summary>
        /// 解析文件
        /// </summary>
        public Queue_properties ParsePath(string path)
        {
            // Reads the whole file as UTF-8, the same encoding SaveToPath writes with, and passes
            // the text to ParseJson.
            string txt = File.ReadAllText(path, Encoding.UTF8);
            return ParseJson(txt);
        }

        /// <summary>
        /// 解析json
        /// </summary>
        public Queue_properties ParseJson(string json)
        {
            // Deserializes into a separate instance and then copies each of the nine settings onto
            // this one, so the calling object is updated in place. The returned value is that
            // separate instance, not this.
            Queue_properties parsed = JsonHelper.DeserializeObject1<Queue_properties>(json, false);
            this.Call = parsed.Call;
            this.Free = parsed.Free;
            this.Work = parsed.Work;
            this.Pause = parsed.Pause;
            this.Wait = parsed.Wait;
            this.BackgroundColor = parsed.BackgroundColor;
            this.IsQuery = parsed.IsQuery;
            this.MaxCallShowCount = parsed.MaxCallShowCount;
            this.InsertStart = parsed.InsertStart;
            return parsed;
        }

        #region static
        /// <summary>
        /// 创建模拟排版
        /// </summary>
        public static qBlock Create_Call()
        {
            // Builds a default call layout of six bold, centered words. Only the third word
            // carries a line break, so the first line holds the {ticket} text and the second the
            // {window} text. The window number alone is white at size 55; the other words are red.
            // The placeholders are left for qBlock's rendering methods to fill.
            qBlock block = new qBlock(Format_Type.Call);
            qWord word = new qWord("#ff0000", "微软雅黑", "30", "bold", "请", false, "Center");
            qWord word2 = new qWord("#ff0000", "微软雅黑", "50", "bold", "{ticket}", false, "Center");
            qWord word3 = new qWord("#ff0000", "微软雅黑", "30", "bold", "号", true, "Center");
            qWord word4 = new qWord("#ff0000", "微软雅黑", "30", "bold", "到", false, "Center");
            qWord word5 = new qWord("#ffffff", "微软雅黑", "55", "bold", "{window}", false, "Center");
            qWord word6 = new qWord("#ff0000", "微软雅黑", "30", "bold", "号窗口办理业务", false, "Center");
            block.Lines.Add(word);
            block.Lines.Add(word2);
            block.Lines.Add(word3);
            block.Lines.Add(word4);
            block.Lines.Add(word5);
            block.Lines.Add(word6);

            return block;
        }

        /// <summary>
        /// 创建暂停排版
        /// </summary>
        /// <returns></returns>
        public static qBlock Create_Pause()
        {
            // Default pause layout: one green, bold, centered word with fixed text and no
            // placeholders, so every rendering method outputs it unchanged.
            qBlock block = new qBlock(Format_Type.Pause);
            qWord word = new qWord();
            word.FontColor = "#00ff00";
            word.FontName = "黑体";
            word.FontSize = "40";
            word.FontStyle = "Bold";
            word.Text = "暂停服务";
            word.HasLineBreak = false;
            word.Align = "Center";

            block.Lines.Add(word);

            return block;
        }

        /// <summary>
        /// 创建忙碌排版
        /// </summary>
        /// <returns></returns>
        public static qBlock Create_Work()
        {
            // Default busy layout: one word whose {window} placeholder is replaced by the window
            // number when rendered.
            qBlock block = new qBlock(Format_Type.Work);
            qWord word = new qWord();
            word.FontColor = "#00ff00";
            word.FontName = "黑体";
            word.FontSize = "40";
            word.FontStyle = "Bold";
            word.Text = "{window}号窗口忙碌中";
            word.HasLineBreak = false;
            word.Align = "Center";

            block.Lines.Add(word);

            return block;
        }

        /// <summary>
        /// 创建空闲排版
        /// </summary>
        public static qBlock Create_Free()
        {
            // Default idle layout of two words. The first sets HasLineBreak, so ToRunForWPF emits
            // a LineBreak between them and the greeting spans two lines.
            qBlock block = new qBlock(Format_Type.Free);
            qWord word1 = new qWord();
            word1.FontColor = "#00ff00";
            word1.FontName = "黑体";
            word1.FontSize = "30";
            word1.FontStyle = "Bold";
            word1.Text = "你好！";
            word1.HasLineBreak = true;
            word1.Align = "Center";

            block.Lines.Add(word1);

            qWord word2 = new qWord();
            word2.FontColor = "#00ff00";
            word2.FontName = "黑体";
            word2.FontSize = "30";
            word2.FontStyle = "Bold";
            word2.Text = "欢迎您的光临！";
            word2.HasLineBreak = false;
            word2.Align = "Center";

            block.Lines.Add(word2);

            return block;
        }

        /// <summary>
        /// 创建等待排版
        /// </summary>
        /// <returns></returns>
        public static qBlock Create_Wait()
        {
            // Default waiting layout: a single {number} word, which ToRunForWPF_wait repeats once
            // for each waiting item.
            qBlock block = new qBlock(Format_Type.Wait);
            qWord word = new qWord();
            word.FontColor = "#00ff00";
            word.FontName = "黑体";
            word.FontSize = "40";
            word.FontStyle = "Bold";
            word.Text = "{number}";
            word.HasLineBreak = false;
            word.Align = "Center";

            block.Lines.Add(word);

            return block;
        }
        #endregion

    }

    /// <summary>
    /// 一排字体
    /// </summary>
    public class qBlock
    {
        /// <summary>
        /// Keeps the given list reference as Lines, so words added to that list later also appear
        /// in the block.
        /// </summary>
        public qBlock(Format_Type type, List<qWord> words)
        {
            this.FType = type;
            this.Lines = words;
        }

        public qBlock(Format_Type type)
            : this(type, new List<qWord>())
        {
        }

        /// <summary>
        /// The parameterless form defaults to the Call type with an empty word list, so Lines is
        /// not null right after construction.
        /// </summary>
        public qBlock()
            : this(Format_Type.Call)
        {
        }

        /// <summary>
        /// 代表的类型
        /// </summary>
        public Format_Type FType { get; set; }

        /// <summary>
        /// 行
        /// </summary>
        public List<qWord> Lines { get; set; }

        /// <summary>
        /// 生成WPF的Run集合
        /// </summary>
        public string ToRunForWPF_wait(int colCount,List<string> data)
        {
            // Renders the word template once with empty ticket, window and winName, so those
            // placeholders disappear and only {number} remains to fill for each item.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < this.Lines.Count; i++)
            {
                sb.Append(this.Lines[i].ToRunForWPF("", "", ""));
            }

            //组合数据块
            string runs = "";
            //第一行的换行符 ；因为Wrap控件会自动换行，所以最后一排不用考虑换行的问题
            for (int i = 0; i < data.Count; i++)
            {
                // Each waiting item gets its own copy of the rendered template, with {number}
                // replaced by the XML-escaped item, so a five-item list yields five copies.
                string item = data[i];
                runs = runs + sb.ToString().Replace("{number}", System.Security.SecurityElement.Escape(item));

                // A LineBreak follows every colCount-th item. With colCount 3 and five items, the
                // only break comes after index 2 (index 4 gives 4 % 3 = 1), so the rows hold 3 and
                // 2 items. A colCount of 0 makes the modulo throw DivideByZeroException. The
                // 100000 that ZXData.SplitWaitItems sets for single-row data means no break in
                // practice.
                if (i % colCount == colCount - 1)
                {
                    runs = runs + "<LineBreak/>";
                }

             
            }
           

            //返回结果
            return runs;
        }

        /// <summary>
        /// Left-pads until the display width reaches length, counting each character above U+00FF
        /// as two columns; PadLeft's target is shifted by the difference between that width and
        /// Length. Example: "A区" has width 3 and Length 2, so a length of 6 becomes PadLeft(5) and
        /// adds three spaces. A length below the width leaves the text unchanged, unless the
        /// computed total goes negative, which PadLeft rejects.
        /// </summary>
        public static string PadLeftWhileDouble(string input, int length, char paddingChar = ' ')
        {
            int strlen = GetSingleLength(input);
            return input.PadLeft(length - strlen + input.Length, paddingChar);
        }

        /// <summary>
        /// Counts display columns by replacing each character outside U+0000 to U+00FF with two
        /// ASCII letters and taking the length. For example, "12号" becomes "12aa", width 4; null or
        /// empty input gives 0.
        /// </summary>
        private static int GetSingleLength(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            return System.Text.RegularExpressions.Regex.Replace(input, @"[^\x00-\xff]", "aa").Length;
        }

        /// <summary>
        /// Right-hand counterpart of PadLeftWhileDouble, using the same width correction.
        /// </summary>
        public static string PadRightWhileDouble(string input, int length, char paddingChar = ' ')
        {
            int strlen = GetSingleLength(input);
            return input.PadRight(length - strlen + input.Length, paddingChar);
        }

        /// <summary>
        /// Centers a ticket number in a field of tickNumLength double-width units, which is twice
        /// that many columns. heji is the number of missing columns. When heji is exactly 1, the
        /// single space goes on the left; otherwise heji / 2 spaces go left and the rest go right.
        /// Example: a length of 3 gives 6 columns, and "A12" is 3 wide, so heji is 3 and the result
        /// is " A12  ". A length of 0 or less, or a value already at least as wide, is returned
        /// unchanged.
        /// </summary>
        public string SetTicketNum(string tickNum, int tickNumLength)
        {
            tickNumLength = tickNumLength * 2;
            int strlen_ticket = GetSingleLength(tickNum);
            if (tickNumLength > 0 && tickNumLength > strlen_ticket)
            {
                int heji = tickNumLength - strlen_ticket;
                if (heji % 2 > 0)
                {
                    if (heji == 1)
                    {
                        tickNum = PadLeftWhileDouble(tickNum, tickNumLength, ' ');
                    }
                    else
                    {
                        // Odd heji above 1 is split the same way as the even case, with the extra
                        // column landing on the right.
                        int half = heji / 2;
                        tickNum = PadLeftWhileDouble(tickNum, strlen_ticket + half, ' ');
                        tickNum = PadRightWhileDouble(tickNum, tickNumLength, ' ');
                    }
                }
                else
                {
                    // Even heji splits equally: "12" in 6 columns gets two spaces on each side.
                    int half = heji / 2;
                    tickNum = PadLeftWhileDouble(tickNum, strlen_ticket + half, ' ');
                    tickNum = PadRightWhileDouble(tickNum, tickNumLength, ' ');
                }
            }

            return tickNum;
        }

        /// <summary>
        /// Same centering as SetTicketNum, applied to the window number with windowLength
        /// double-width units.
        /// </summary>
        public string SetWindow(string window, int windowLength)
        {
            windowLength = windowLength * 2;
            int strlen_window = GetSingleLength(window);
            if (windowLength > 0 && windowLength > strlen_window)
            {
                int heji = windowLength - strlen_window;
                if (heji % 2 > 0)
                {
                    if (heji == 1)
                    {
                        window = PadLeftWhileDouble(window, windowLength, ' ');
                    }
                    else
                    {
                        int half = heji / 2;
                        window = PadLeftWhileDouble(window, strlen_window + half, ' ');
                        window = PadRightWhileDouble(window, windowLength, ' ');
                    }
                }
                else
                {
                    int half = heji / 2;
                    window = PadLeftWhileDouble(window, strlen_window + half, ' ');
                    window = PadRightWhileDouble(window, windowLength, ' ');
                }
            }

            return window;
        }

        /// <summary>
        /// Same centering rule, applied to the window name.
        /// </summary>
        public string SetWinName(string winName, int winNameLength)
        {
            winNameLength = winNameLength * 2;
            int strlen_winName = GetSingleLength(winName);
            if (winNameLength > 0 && winNameLength > strlen_winName)
            {
                int heji = winNameLength - strlen_winName;
                if (heji % 2 > 0)
                {
                    if (heji == 1)
                    {
                        winName = PadLeftWhileDouble(winName, winNameLength, ' ');
                    }
                    else
                    {
                        int half = heji / 2;
                        winName = PadLeftWhileDouble(winName, strlen_winName + half, ' ');
                        winName = PadRightWhileDouble(winName, winNameLength, ' ');
                    }
                }
                else
                {
                    int half = heji / 2;
                    winName = PadLeftWhileDouble(winName, strlen_winName + half, ' ');
                    winName = PadRightWhileDouble(winName, winNameLength, ' ');
                }
            }

            return winName;
        }

        /// <summary>
        /// Same centering rule, applied to the name; the callers here only pass non-empty names.
        /// </summary>
        public string SetName(string name, int nameLength)
        {
            nameLength = nameLength * 2;
            int strlen_name = GetSingleLength(name);
            if (nameLength > 0 && nameLength > strlen_name)
            {
                int heji = nameLength - strlen_name;
                if (heji % 2 > 0)
                {
                    if (heji == 1)
                    {
                        name = PadLeftWhileDouble(name, nameLength, ' ');
                    }
                    else
                    {
                        int half = heji / 2;
                        name = PadLeftWhileDouble(name, strlen_name + half, ' ');
                        name = PadRightWhileDouble(name, nameLength, ' ');
                    }
                }
                else
                {
                    int half = heji / 2;
                    name = PadLeftWhileDouble(name, strlen_name + half, ' ');
                    name = PadRightWhileDouble(name, nameLength, ' ');
                }
            }

            return name;
        }

        /// <summary>
        /// Plain rendering: substitutes ticket, window and winName into each word without any
        /// padding and joins the resulting Run elements in order.
        /// </summary>
        public string ToRunForWPF_nowait(string ticket, string window, string winName)
        {
            StringBuilder sb = new StringBuilder();

            //进行替换并拼接字符串
            for (int i = 0; i < this.Lines.Count; i++)
            {
                sb.Append(this.Lines[i].ToRunForWPF(ticket, window, winName));
            }

            return sb.ToString();
        }

        /// <summary>
        /// 生成WPF的Run集合 综合排版
        /// </summary>
        public string ToRunForWPF_nowaitZonghe(string name, string ticket, string window, string winName,
            int nameLength, int tickNumLength, int winNumLength, int winNameLength)
        {
            // Values are centered in their fixed widths before substitution, so each placeholder
            // produces text of a constant column width.
            ticket = this.SetTicketNum(ticket, tickNumLength);
            window = this.SetWindow(window, winNumLength);
            winName = this.SetWinName(winName, winNameLength);

            // The name is optional: a null or empty name skips padding and is substituted as it
            // is.
            if (!string.IsNullOrEmpty(name))
            {
                name = this.SetName(name, nameLength);
            }

            StringBuilder sb = new StringBuilder();

            //进行替换并拼接字符串
            for (int i = 0; i < this.Lines.Count; i++)
            {
                // ToRunForWPFZonghe also fills {name}, which the plain ToRunForWPF leaves in the
                // text.
                sb.Append(this.Lines[i].ToRunForWPFZonghe(name, ticket, window, winName));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same padding and substitution as ToRunForWPF_nowaitZonghe, except that every Run takes
        /// the given color instead of each word's own FontColor.
        /// </summary>
        public string ToRunForWPF_nowaitChangeColor(string name, string ticket, string window, string color, string winName,
            int nameLength, int tickNumLength, int winNumLength, int winNameLength)
        {
            ticket = this.SetTicketNum(ticket, tickNumLength);
            window = this.SetWindow(window, winNumLength);
            winName = this.SetWinName(winName, winNameLength);

            if (!string.IsNullOrEmpty(name))
            {
                name = this.SetName(name, nameLength);
            }

            StringBuilder sb = new StringBuilder();

            //进行替换并拼接字符串
            for (int i = 0; i < this.Lines.Count; i++)
            {
                sb.Append(this.Lines[i].ToRunForWPFChangeColor(name, ticket, window, color, winName));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins each word's raw Text template, placeholders included, with no markup or line
        /// breaks.
        /// </summary>
        public override string ToString()
        {
            string res = "";
            foreach (var item in Lines)
            {
                res += item.ToString();
            }
            return res;
        }
    }

    /// <summary>
    /// 一个字
    /// </summary>
    public class qWord
    {
        public qWord(string fontcolor, string fontname, string fontsize, string fontstyle, string text, bool haslinebreak, string align)
        {
            FontColor = fontcolor;
            FontName = fontname;
            FontSize = fontsize;
            FontStyle = fontstyle;
            Text = text;
            HasLineBreak = haslinebreak;
            this.Align = align;
        }

        /// <summary>
        /// Default word: black as an HTML color string, size 30, bold, centered, no line break,
        /// with fixed sample text.
        /// </summary>
        public qWord()
            : this(System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Black), "宋体", "30", "Bold", "呈现文字", false, "Center")
        {
        }
        /// <summary>
        /// 字体名称
        /// </summary>
        public string FontName { get; set; }
        /// <summary>
        /// 字体样式
        /// </summary>
        public string FontStyle { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        public string FontSize { get; set; }
        /// <summary>
        /// 字体颜色
        /// </summary>
        public string FontColor { get; set; }
        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 对齐方式
        /// </summary>
        public string Align { get; set; }

        /// <summary>
        ///  之后是否换行
        /// </summary>
        public bool HasLineBreak { get; set; }

        /// <summary>
        /// 生成WPF的Run
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="window"></param>
        /// <param name="winName"></param>
        public string ToRunForWPF(string ticket, string window, string winName)
        {
            // Placeholders are replaced with XML-escaped values, so characters such as &, < and "
            // in a value cannot break the Text attribute; for example, "A&1" becomes "A&amp;1".
            // {name} and {number} are not touched here, which leaves {number} for
            // ToRunForWPF_wait.
            string _text = Text;
            _text = _text.Replace("{ticket}", System.Security.SecurityElement.Escape(ticket));
            _text = _text.Replace("{window}", System.Security.SecurityElement.Escape(window));
            _text = _text.Replace("{winName}", System.Security.SecurityElement.Escape(winName));

            StringBuilder sb = new StringBuilder();
            // Emits one Run element string with the word's color, font, size and FontStyle, the
            // last written as FontWeight.
            sb.Append(string.Format(@"<Run Foreground=""{0}"" FontFamily=""{1}"" FontSize=""{2}""  FontWeight=""{3}"" Text=""{4}"" ></Run>", FontColor, FontName, FontSize, FontStyle, _text));
            // The LineBreak is appended after the Run, so the next word starts on a new line.
            if (this.HasLineBreak)
            {
                sb.Append("<LineBreak/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 生成WPF的Run
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="window"></param>
        /// <param name="winName"></param>
        public string ToRunForWPFZonghe(string name, string ticket, string window, string winName)
        {
            // Same as ToRunForWPF plus substitution of {name}. A null value makes
            // SecurityElement.Escape return null, and Replace then removes that placeholder.
            string _text = Text;

            _text = _text.Replace("{ticket}", System.Security.SecurityElement.Escape(ticket));
            _text = _text.Replace("{window}", System.Security.SecurityElement.Escape(window));
            _text = _text.Replace("{winName}", System.Security.SecurityElement.Escape(winName));

            _text = _text.Replace("{name}", System.Security.SecurityElement.Escape(name));

            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format(@"<Run Foreground=""{0}"" FontFamily=""{1}"" FontSize=""{2}""  FontWeight=""{3}"" Text=""{4}""></Run>", FontColor, FontName, FontSize, FontStyle, _text));
            if (this.HasLineBreak)
            {
                sb.Append("<LineBreak/>");
            }
            return sb.ToString();
        }

        public string ToRunForWPFChangeColor(string name, string ticket, string window, string color, string winName)
        {
            string _text = Text;

            _text = _text.Replace("{ticket}", System.Security.SecurityElement.Escape(ticket));
            _text = _text.Replace("{window}", System.Security.SecurityElement.Escape(window));
            _text = _text.Replace("{winName}", System.Security.SecurityElement.Escape(winName));

            _text = _text.Replace("{name}", System.Security.SecurityElement.Escape(name));

            StringBuilder sb = new StringBuilder();

            // Identical to ToRunForWPFZonghe, except that the color argument replaces FontColor in
            // the Foreground attribute.
            sb.Append(string.Format(@"<Run Foreground=""{0}"" FontFamily=""{1}"" FontSize=""{2}""  FontWeight=""{3}"" Text=""{4}""></Run>", color, FontName, FontSize, FontStyle, _text));
            if (this.HasLineBreak)
            {
                sb.Append("<LineBreak/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the raw template Text with its placeholders unreplaced.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
