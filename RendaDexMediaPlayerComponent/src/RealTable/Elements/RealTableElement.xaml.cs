/*
 * Shows a table built from an HTML-like template (programContent) and filled with rows parsed from
 * a data XML, cycling the data rows page by page on a timer. The constructor counts tr and td
 * elements in the template to fix the row and column counts, then parses the data or builds a
 * blank model of that size. When the control loads, Control_Loaded runs InitPanel, InitTable and
 * InitData in that order, so the grid and cell elements exist before text is written and the timer
 * starts. Each tick moves to the next page and rewrites the data cells through InsertRow. Column
 * widths and cell backgrounds are read from inline style attributes of the template through
 * GetCellStyle.
 */
using RendaDex.Media.Model.Other;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace RendaDex.Media.PlayerComponent.RealTable.Elements
{
    public partial class RealTableElement : UserControl
    {
        /// <summary>
        /// Setting this enables or disables the paging timer. Before the control has loaded the
        /// timer is null, so only the field changes, and InitData starts its new timer without
        /// reading the field.
        /// </summary>
        public bool IsPause
        {
            get
            {
                return isPause;
            }
            set
            {
                if (timer != null)
                {
                    timer.IsEnabled = !value;
                }
                isPause = value;
            }
        }
        private bool isPause = false;

        private Size tableSize;
        private SWDataTableModel model;

        private List<BorderTextElement> tableCols = null;
        private List<List<BorderTextElement>> tableRows = null;
        private DispatcherTimer timer;
        /// <summary>
        /// Number of pages of data rows, and the zero-based page currently shown; both are set in
        /// InitTable.
        /// </summary>
        private int pageCount;
        private int indexPage;
        /// <summary>
        /// Row count taken from the template, including the header row; only rowNum - 1 rows per
        /// page hold data.
        /// </summary>
        private int rowNum;
        private int colNum;
        private int timerSpan;


        private double fontSize;
        private System.Windows.Media.Color fontColor;
        private System.Windows.Media.FontFamily fontFamily;

        private string programContent;

        /// <summary>
        /// Only counts rows and columns and loads the data; no visual elements are created until
        /// Control_Loaded.
        /// </summary>
        public RealTableElement(string _programContent, string dataXml, int timerSpan, Size tableSize, double _fontSize, System.Windows.Media.Color _fontColor, string _fontName)
        {
            InitializeComponent();
            this.programContent = _programContent;

            if (!String.IsNullOrEmpty(programContent))
            {
                // GetCellStyle strips the same tag before parsing, so both read identical text.
                programContent = programContent.Replace("<br />", "");
                XDocument programDoc = XDocument.Parse(programContent);

                int totalTr = programDoc.Descendants("tr").Count();
                int totalTd = programDoc.Descendants("td").Count();
                // Integer division gives the columns per row, e.g. 4 tr and 12 td give 3 columns.
                // A template with no tr makes this divide by zero and throw.
                int totalCols = totalTd / totalTr;

                rowNum = totalTr;
                colNum = totalCols;


            }


            SWDataTableModel modelData = new SWDataTableModel();
            // Empty data gives a blank model of the template's size. Otherwise a failed parse
            // still leaves the empty model TryConvertToSWData created, because its return value is
            // ignored.
            if (string.IsNullOrEmpty(dataXml))
            {
                modelData = CreateEmptySWDataTableModel(rowNum, colNum);
            }
            else
            {
                TryConvertToSWData(dataXml, out modelData);
            }
            model = modelData;

            this.timerSpan = timerSpan;
            this.tableSize = tableSize;

            this.fontSize = _fontSize;
            this.fontColor = _fontColor;
            this.fontFamily = new System.Windows.Media.FontFamily(_fontName);
        }

        /// <summary>
        /// 创建一个空白的数据表
        /// </summary>
        /// <param name="rowNum">行数</param>
        /// <param name="colNum">列数</param>
        /// <returns>SWDataTableModel</returns>
        private SWDataTableModel CreateEmptySWDataTableModel(int rowNum, int colNum)
        {
            // Fills rowNum rows of colNum empty strings. Columns grows by colNum per row, so a 3
            // by 4 table gets 12 entries, of which InsertTitle reads only the first colNum.
            SWDataTableModel emptyModel = new SWDataTableModel();

            List<List<string>> rows = new List<List<string>>();
            List<string> cols = new List<string>();

            for (int r = 0; r < rowNum; r++)
            {
                List<string> rowData = new List<string>();
                for (int c = 0; c < colNum; c++)
                {
                    rowData.Add(string.Empty);
                    cols.Add(string.Empty);
                }
                rows.Add(rowData);
            }

            emptyModel.MainTitle = string.Empty;
            emptyModel.Rows = rows;
            emptyModel.Columns = cols;

            return emptyModel;
        }

        /// <summary>
        /// 初始化Panel
        /// </summary>
        private void InitPanel()
        {
            // The title band and the table share the height by star ratio, e.g. with rowNum 5 the
            // split is 1.5 : 5, or 2 : 5 when a subtitle is present.
            double mainHeight = 1.5;
            if (!string.IsNullOrWhiteSpace(model.SubTitle))
            {
                mainHeight = 2;
            }
            panel.RowDefinitions[0].Height = new GridLength(mainHeight, GridUnitType.Star);
            panel.RowDefinitions[1].Height = new GridLength(rowNum, GridUnitType.Star);
        }

        /// <summary>
        /// 初始化table
        /// </summary>
        private void InitTable()
        {
            // Grid row 0 holds the header cells and rows 1 to rowNum - 1 hold data cells.
            for (int r = 0; r < rowNum; r++)
            {
                context.RowDefinitions.Add(new RowDefinition());
            }

            for (int c = 0; c < colNum; c++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                // Widths come from the template's first row only. A percentage is taken of
                // tableSize.Width, e.g. 25% of 800 gives 200 px. With no width, or a value that
                // fails to parse (left at 0), the column keeps its default star width.
                string widthStyle = GetCellStyle(0, c, "width");
                if (widthStyle.Contains("%"))
                {
                    double widthD = 0;
                    double.TryParse(widthStyle.Replace("%", ""), out widthD);
                    if (!double.IsNaN(widthD) && widthD > 0)
                    {
                        double colWidth = widthD / 100 * tableSize.Width;
                        columnDefinition.Width = new GridLength(colWidth, GridUnitType.Pixel);
                    }
                }
                else if (widthStyle.Contains("px"))
                {
                    double widthD = 0;
                    double.TryParse(widthStyle.Replace("px", ""), out widthD);
                    if (!double.IsNaN(widthD) && widthD > 0)
                    {
                        columnDefinition.Width = new GridLength(widthD, GridUnitType.Pixel);
                    }
                }
                context.ColumnDefinitions.Add(columnDefinition);
            }

            tableCols = new List<BorderTextElement>();

            for (int c = 0; c < colNum; c++)
            {
                BorderTextElement itemElement = new BorderTextElement();

                // Only the first column draws a left edge and only header cells draw a top edge;
                // every other cell relies on its neighbour's right or bottom edge, so lines are
                // not doubled.
                if (c == 0)
                {
                    itemElement.Border = new Thickness(1, 1, 1, 1);
                }
                else
                {
                    itemElement.Border = new Thickness(0, 1, 1, 1);
                }

                // A cell without background-color yields an empty string, which FromHtml turns
                // into Color.Empty, a fully transparent color.
                System.Drawing.Color backColor = System.Drawing.ColorTranslator.FromHtml(GetCellStyle(0, c, "background-color"));
                itemElement.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B));

                itemElement.TextFontSize = fontSize;
                itemElement.TextFontName = fontFamily.Source;
                itemElement.ItemBrush = new SolidColorBrush(fontColor);
                tableCols.Add(itemElement);
                context.Children.Add(itemElement);
                Grid.SetColumn(itemElement, c);
            }

            tableRows = new List<List<BorderTextElement>>();

            // Template row r maps to tableRows[r - 1], so tableRows holds rowNum - 1 rows.
            for (int r = 1; r < rowNum; r++)
            {
                List<BorderTextElement> rowElementList = new List<BorderTextElement>();
                for (int c = 0; c < colNum; c++)
                {
                    BorderTextElement dataItemElement = new BorderTextElement();

                    if (c == 0)
                    {
                        dataItemElement.Border = new Thickness(1, 0, 1, 1);
                    }
                    else
                    {
                        dataItemElement.Border = new Thickness(0, 0, 1, 1);
                    }

                    System.Drawing.Color backColor = System.Drawing.ColorTranslator.FromHtml(GetCellStyle(r, c, "background-color"));
                    dataItemElement.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B));

                    dataItemElement.TextFontSize = fontSize;
                    dataItemElement.TextFontName = fontFamily.Source;
                    dataItemElement.ItemBrush = new SolidColorBrush(fontColor);
                    rowElementList.Add(dataItemElement);
                    context.Children.Add(dataItemElement);
                    Grid.SetRow(dataItemElement, r);
                    Grid.SetColumn(dataItemElement, c);
                }
                tableRows.Add(rowElementList);
            }


            indexPage = 0;
            // Rows[0] is the header, so Rows.Count - 1 data rows are split into pages of rowNum -
            // 1, rounded up: 11 rows with rowNum 4 give 10 / 3 = 3 plus 1 for the remainder, 4
            // pages. A one-row template makes the divisor zero and throws.
            pageCount = (model.Rows.Count - 1) / (rowNum - 1);
            if ((model.Rows.Count - 1) % (rowNum - 1) != 0)
            {
                pageCount++;
            }
        }

        /// <summary>
        /// 初始化标题
        /// </summary>
        private void InsertTitle()
        {
            mainTitle.Text = model.MainTitle;
            mainTitle.FontFamily = fontFamily;
            mainTitle.FontSize = fontSize;
            mainTitle.Foreground = new SolidColorBrush(fontColor);


            for (int c = 0; c < colNum; c++)
            {
                tableCols[c].FontFamily = fontFamily;
                tableCols[c].FontSize = fontSize;
                // Columns needs at least colNum entries, or the index throws.
                tableCols[c].Text = model.Columns[c];
                tableCols[c].Foreground = new SolidColorBrush(fontColor);
            }
        }

        /// <summary>
        /// 插入行
        /// </summary>
        private void InsertRow()
        {
            // Page p shows model rows p * (rowNum - 1) + 1 onward; with rowNum 4, page 2 shows
            // rows 7, 8 and 9. The + 1 skips the header row.
            int pageStartIndex = indexPage * (rowNum - 1);
            for (int r = 0; r < rowNum - 1; r++)
            {
                int i = pageStartIndex + r + 1;
                for (int c = 0; c < colNum; c++)
                {
                    if (i < model.Rows.Count)
                    {
                        tableRows[r][c].FontFamily = fontFamily;
                        tableRows[r][c].FontSize = fontSize;
                        // Each data row must hold at least colNum cells for this index to succeed.
                        tableRows[r][c].Text = model.Rows[i][c];
                        tableRows[r][c].Foreground = new SolidColorBrush(fontColor);
                    }
                    else
                    {
                        // Slots past the last data row on the final page are blanked; only their
                        // text is cleared.
                        tableRows[r][c].Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            InsertTitle();
            InsertRow();
            timer = new DispatcherTimer();
            // timerSpan is taken as whole seconds. A DispatcherTimer raises Tick on the UI thread,
            // so Timer_Tick can update the cells directly.
            timer.Interval = new TimeSpan(0, 0, timerSpan);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// 尝试转换数据
        /// </summary>
        /// <param name="xml">原数据</param>
        /// <param name="swData">目标数据</param>
        /// <returns></returns>
        private bool TryConvertToSWData(string xml, out SWDataTableModel swData)
        {
            bool success = false;
            swData = new SWDataTableModel();
            if (string.IsNullOrEmpty(xml))
            {
                return success;
            }

            try
            {
                // Removes a byte-order mark placed before the first tag so the text parses.
                XDocument xDoc = XDocument.Parse(xml.Replace("\uFEFF<", "<").Replace(">", ">"));

                // The first Title element anywhere in the document supplies the main title, if one
                // exists.
                XElement titleNode = xDoc.Descendants("Title").FirstOrDefault();
                if (titleNode != null)
                {
                    swData.MainTitle = titleNode.Value;
                }

                List<string> colData = new List<string>();
                List<List<string>> rowData = new List<List<string>>();

                // Every tr becomes a row in Rows, including the first, whose cells are also copied
                // into Columns. Rows[0] therefore repeats the header, which is why InsertRow and
                // the page count skip index 0.
                List<XElement> trList = xDoc.Descendants("tr").ToList();
                for (int i = 0; i < trList.Count; i++)
                {
                    List<string> colDataTemp = new List<string>();
                    foreach (XElement el in trList[i].Descendants("td").ToList())
                    {
                        if (i == 0)
                        {
                            colData.Add(el.Value);
                        }
                        colDataTemp.Add(el.Value);
                    }
                    rowData.Add(colDataTemp);
                }

                swData.Columns = colData;
                swData.Rows = rowData;
                success = true;
            }
            catch
            {
            }
            // Any parse error is swallowed and false is returned. Columns and Rows are assigned
            // only after every row is read, so on failure swData holds at most the title.
            return success;
        }


        /// <summary>
        /// Advances one page and wraps to 0 after the last one; with zero or one page it always
        /// stays at 0.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            indexPage++;
            if (indexPage >= pageCount)
            {
                indexPage = 0;
            }
            InsertRow();
        }

        /// <summary>
        /// 插入加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // The order is required: InitTable needs the row heights in place, and InitData uses
            // the cells and pageCount that InitTable creates.
            InitPanel();
            InitTable();
            InitData();
        }

        /// <summary>
        /// 获取指定行列的指定属性值
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="colIndex"></param>
        /// <param name="styleName"></param>
        /// <returns></returns>
        private string GetCellStyle(int rowIndex, int colIndex, string styleName)
        {
            // Parses the template again on each call and picks the rowIndex-th tr and then the
            // colIndex-th td in document order, returning "" when either is missing or there is no
            // style attribute. styleName is compared with the lower-cased property name, so
            // callers pass it in lower case.
            string style = "";
            try
            {
                if (!string.IsNullOrEmpty(programContent))
                {
                    XElement rowNode = XDocument.Parse(programContent.Replace("<br />", "")).Descendants("tr").Where((o, index) =>
                       {
                           return index == rowIndex;
                       }).FirstOrDefault();
                    if (rowNode == null)
                    {
                        return style;
                    }

                    XElement colNode = rowNode.Descendants("td").Where((o, index) =>
                    {
                        return index == colIndex;
                    }).FirstOrDefault();
                    if (colNode == null)
                    {
                        return style;
                    }

                    XAttribute styleAtt = colNode.Attribute("style");
                    if (styleAtt == null || string.IsNullOrEmpty(styleAtt.Value))
                    {
                        return style;
                    }

                    string[] propertyList = styleAtt.Value.Split(';').ToArray();
                    foreach (string property in propertyList)
                    {
                        string[] nodeName = property.Split(':').ToArray();
                        // Segments without a colon, such as the empty one after a trailing
                        // semicolon, are skipped. If a property repeats, the last one wins.
                        if (nodeName.Length > 1 && nodeName[0].Trim().ToLower() == styleName)
                        {
                            style = nodeName[1].Trim();
                            // Turns rgb(r, g, b) into hex, e.g. rgb(255, 0, 16) becomes #ff0010,
                            // so ColorTranslator.FromHtml can read it.
                            if (style.StartsWith("rgb(")) style = "#" + string.Concat(style.Substring(4).TrimEnd(')').Split(',').Select(v => int.Parse(v).ToString("x2")));
                        }
                    }

                }
            }
            catch
            {

            }
            // Any exception while parsing is swallowed and the value found so far is returned.
            return style;
        }
    }
}
