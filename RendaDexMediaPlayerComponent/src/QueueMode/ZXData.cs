/*
 * Carries one parsed queue message, which takes one of two shapes: a call/status record (kind,
 * window, ticket, state, alias) or a list of waiting items with a column count. tryParse_call and
 * tryParse_wait turn raw text into instances and return null for anything that doesn't fit.
 * SplitWaitItems breaks the wait payload into cells and picks the column count that
 * qBlock.ToRunForWPF_wait uses for line breaks. IsCall tells the two shapes apart.
 */
using RendaDex.Media.Constant;
using System;
using System.Collections.Generic;

namespace QueueMode
{
    /// <summary>
    /// 排队数据
    /// </summary>
    public class ZXData
    {
        /// <summary>
        /// Default instance: kind and window "0", empty ticket and alias, State None, so IsCall is
        /// false. The chained constructor already creates the list and sets MaxCol to 1; the body
        /// repeats that.
        /// </summary>
        public ZXData()
            : this("0", "0", "", zx_State.None, "")
        {
            WaittingItems = new List<string>();
            MaxCol = 1;
        }

        /// <summary>
        /// Parses the state name with Enum.Parse, which is case-sensitive and accepts names such as
        /// "L" as well as numeric strings; an unknown name throws ArgumentException.
        /// </summary>
        public ZXData(string kindNum, string winNum, string tickNum, string state, string aliasName)
            : this(kindNum, winNum, tickNum, (zx_State)Enum.Parse(typeof(zx_State), state), aliasName)
        {
            WaittingItems = new List<string>();
            MaxCol = 1;
        }

        public ZXData(string kindNum, string winNum, string tickNum, zx_State state, string aliasName)
        {
            this.kindNum = kindNum;
            this.WinNum = winNum;
            this.TickNum = tickNum;
            this.State = state;
            this.AliasName = aliasName;
            this.WaittingItems = new List<string>();
            this.MaxCol = 1;
        }

        /// <summary>
        /// Stores the given list reference as WaittingItems. A null list makes IsCall throw when
        /// State is not None, and makes ToString throw when State is None.
        /// </summary>
        public ZXData(string kindNum, string winNum, string tickNum, zx_State state, string aliasName, List<string> waittingItems, int maxCol)
        {
            this.kindNum = kindNum;
            this.WinNum = winNum;
            this.TickNum = tickNum;
            this.State = state;
            this.AliasName = aliasName;
            this.WaittingItems = waittingItems;
            this.MaxCol = maxCol;
        }

        /// <summary>
        /// 业务类型编号
        /// </summary>
        public string kindNum { get; set; }

        /// <summary>
        /// 窗口号
        /// </summary>
        public string WinNum { get; set; }

        /// <summary>
        /// 票号
        /// </summary>
        public string TickNum { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public zx_State State { get; set; }

        /// <summary>
        /// 别名
        /// </summary>
        public string AliasName { get; set; }

        /// <summary>
        /// 等待项
        /// </summary>
        public List<string> WaittingItems { get; set; }

        /// <summary>
        /// 最大列数
        /// </summary>
        public int MaxCol { get; set; }

        /// <summary>
        /// 是否是呼叫数据
        /// </summary>
        public bool IsCall
        {
            // Call data needs a real state and no waiting items. Parsed wait data keeps State
            // None, so it is never a call.
            get { return this.State != zx_State.None && this.WaittingItems.Count == 0; }
        }

        /// <summary>
        /// Produces three output shapes. State None with no items gives the base type name. State
        /// None with items gives each item followed by =====&gt;, then MaxCol; for example, items
        /// "1 " and "2 " with MaxCol 2 give "1 =====&gt;2 =====&gt;MaxCol=2". Any other state gives
        /// kind, window, ticket, alias and state joined by commas.
        /// </summary>
        public override string ToString()
        {
            if (this.State == zx_State.None)
            {
                if (this.WaittingItems.Count == 0)
                    return base.ToString();

                string res = "";
                foreach (string item in this.WaittingItems)
                {
                    res = res + item + "=====>";
                }
                res = res + "MaxCol=" + this.MaxCol.ToString();
                return res;
            }

            return string.Format("{0},{1},{2},{3},{4}", kindNum, WinNum, TickNum, AliasName, State);
        }

        /// <summary>
        /// 解析呼叫数据
        /// </summary>
        public static ZXData tryParse_call(string msg)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                    return null;

                // NUL characters and surrounding whitespace are removed first; a message reduced
                // to nothing, or one without a comma, is rejected.
                msg = msg.Replace("\0", "");
                msg = msg.Trim();
                if (string.IsNullOrEmpty(msg))
                    return null;

                if (!msg.Contains(","))
                    return null;

                // The whole message is upper-cased before splitting, so every field comes back in
                // upper case and a lower-case state letter still matches the upper-case zx_State
                // names.
                string[] parts = msg.ToUpper().Split(',');
                ZXData result = new ZXData();
                // Seven fields: indexes 1 to 5 are kind, window, ticket, state and alias, while 0
                // and 6 are ignored. For example, "X,01,3,A001,L,B,Y" yields kind 01, window 3,
                // ticket A001, state L and alias B.
                if (parts.Length == 7)
                {
                    result.kindNum = parts[1];
                    result.WinNum = parts[2];
                    result.TickNum = parts[3];
                    result.State = (zx_State)Enum.Parse(typeof(zx_State), parts[4]);
                    result.AliasName = parts[5];
                }
                else if (parts.Length == 8)
                {
                    // Eight fields: index 4 is skipped, and state and alias move to indexes 5 and
                    // 6. Any other field count returns null.
                    result.kindNum = parts[1];
                    result.WinNum = parts[2];
                    result.TickNum = parts[3];
                    result.State = (zx_State)Enum.Parse(typeof(zx_State), parts[5]);
                    result.AliasName = parts[6];
                }
                else
                {
                    return null;
                }

                return result;
            }
            catch (Exception ex)
            {
                // A state the enum doesn't define makes Enum.Parse throw. The exception is logged
                // here, so the method returns null instead of failing.
                NTrace.LogAppError("Player", ex);
            }

            return null;
        }

        /// <summary>
        /// 解析等待数据
        /// </summary>
        public static ZXData tryParse_wait(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return null;

            msg = msg.Replace("\0", "");
            msg = msg.Trim();
            if (string.IsNullOrEmpty(msg))
                return null;

            if (!msg.Contains(","))
                return null;

            // The wd and we markers are checked case-insensitively on the whole message, and again
            // on the first and last fields after splitting. So "wdx,1,we" passes the first check
            // but fails the second.
            if (!msg.StartsWith("wd", StringComparison.CurrentCultureIgnoreCase))
                return null;

            if (!msg.EndsWith("we", StringComparison.CurrentCultureIgnoreCase))
                return null;

            string[] parts = msg.Split(',');
            // Exactly three comma-separated fields are required, so the payload itself cannot
            // contain commas.
            if (parts.Length != 3)
                return null;

            if (parts[0].ToLower() != "wd")
                return null;

            if (parts[2].ToLower() != "we")
                return null;

            if (string.IsNullOrEmpty(parts[1].Trim()))
                return null;

            List<string> items = null;
            int colCount = -1;
            SplitWaitItems(parts[1].Trim(), out items, out colCount);
            // SplitWaitItems always sets colCount to at least 1, so the count check is what
            // rejects a payload made only of separators, such as "&nbsp&nbsp".
            if (items == null || colCount == -1 || items.Count == 0)
                return null;

            // The result keeps State None from the default constructor, so IsCall is false for it.
            ZXData result = new ZXData() { WaittingItems = new List<string>() };
            result.WaittingItems.AddRange(items);
            result.MaxCol = colCount;
            return result;
        }

        /// <summary>
        /// 拆分等待项与列数
        /// </summary>
        public static void SplitWaitItems(string data, out List<string> items, out int colCount)
        {
            // colCount starts at 1 and items starts empty, which is exactly what an empty input
            // returns.
            colCount = 1;
            items = new List<string>();
            if (string.IsNullOrEmpty(data))
                return;

            // Rows are split on &br and cells on &nbsp, with empty pieces dropped. With more than
            // one row, colCount is the widest row: "1&nbsp2&nbsp3&br4&nbsp5" gives items "1 ", "2
            // ", "3 ", "4 ", "5 " and colCount 3.
            string[] rows = data.Split(new string[] { "&br" }, StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length > 1)
            {
                int maxCol = 1;
                foreach (string row in rows)
                {
                    string[] cells = row.Split(new string[] { "&nbsp" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cells.Length > maxCol)
                        maxCol = cells.Length;

                    foreach (string cell in cells)
                    {
                        // Each cell is trimmed and given one trailing space, which becomes part of
                        // the rendered {number} text.
                        items.Add(cell.Trim() + " ");
                    }
                }
                colCount = maxCol;
                return;
            }

            // A single row, including one followed only by a trailing &br, keeps all its cells and
            // sets colCount to 100000. qBlock.ToRunForWPF_wait therefore adds no LineBreak until
            // the 100000th item.
            foreach (string cell in data.Split(new string[] { "&nbsp" }, StringSplitOptions.RemoveEmptyEntries))
            {
                items.Add(cell.Trim() + " ");
            }
            colCount = 100000;
        }
    }
}
