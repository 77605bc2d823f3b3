/*
 * Shows a list of bookings as a paged table. The template's first row is a fixed header, and the
 * remaining template rows are body rows that the bookings page through, one page per timer tick.
 * The constructor parses the template for its row and column counts and turns the list into an
 * SWDataTableModel: row 0 is the header, and each later row is one booking, with each column's
 * property chosen by the header cell's name attribute. Control_Loaded builds the grid and header
 * cells, computes the page count, writes the header and the first page, and starts a
 * DispatcherTimer that cycles the pages. IsPause stops and restarts that timer.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.PlayerComponent.Component.Meeting;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace RendaDex.Media.PlayerComponent.Meeting.Elements
{
    /// <summary>
    /// MeetingTableElement.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingTableElement : UserControl
    {
        private bool isPause;
        /// <summary>
        /// 设置是否暂停
        /// </summary>
        public bool IsPause
        {
            set
            {
                // Before the control has loaded the timer does not exist yet, so setting the
                // property then only records the flag.
                if (this.timer != null)
                {
                    this.timer.IsEnabled = !value;
                }
                this.isPause = value;
            }
            get
            {
                return this.isPause;
            }
        }
        private Size tableSize;
        private SWDataTableModel model;
        private List<BorderTextElement> tableCols;
        private List<List<BorderTextElement>> tableRows;
        private DispatcherTimer timer;
        private string programContent;
        /// <summary>
        /// Format used for DateTime booking properties; the constructor replaces it with any
        /// non-empty timeFormat.
        /// </summary>
        private string defaultTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Number of body pages; indexPage is the 0-based page currently shown.
        /// </summary>
        private int pageCount;
        private int indexPage;
        private int rowNum;
        private int colNum;
        /// <summary>
        /// Seconds between page changes.
        /// </summary>
        private int timerSpan;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="list"></param>
        /// <param name="timerSpan"></param>
        /// <param name="tableSize"></param>
        /// <param name="timeFormat"></param>
        public MeetingTableElement(List<Booking> list,  string content, int timerSpan, Size tableSize, string timeFormat)
        {
            this.InitializeComponent();
            this.programContent = content;
            if (!string.IsNullOrEmpty(this.programContent))
            {
                this.programContent = this.programContent.Replace("<br />", "");
                XDocument doc = XDocument.Parse(this.programContent);
                int trCount = doc.Descendants("tr").Count();
                // The column count assumes every template row has the same number of td cells.
                int tdCount = doc.Descendants("td").Count() / trCount;
                this.rowNum = trCount;
                this.colNum = tdCount;
            }
            if (!string.IsNullOrEmpty(timeFormat))
            {
                this.defaultTimeFormat = timeFormat;
            }
            SWDataTableModel dataModel = new SWDataTableModel();
            // A null or empty list gives an all-blank model of the template's size; InsertTitle
            // then falls back to the template's header text.
            if (list == null || list.Count < 1)
            {
                dataModel = this.CreateEmptySWDataTableModel(this.rowNum, this.colNum);
            }
            else
            {
                // The success flag is ignored; on failure the model is the fresh SWDataTableModel
                // created inside TryConvertToSWData.
                this.TryConvertToSWData(list, out dataModel);
            }
            this.model = dataModel;
            this.timerSpan = timerSpan;
            this.tableSize = tableSize;
        }
        /// <summary>
        /// Rows gets rowNum lists of colNum empty strings; Columns gets rowNum × colNum empty
        /// strings in one flat list.
        /// </summary>
        private SWDataTableModel CreateEmptySWDataTableModel(int rowNum, int colNum)
        {
            SWDataTableModel swModel = new SWDataTableModel();
            List<List<string>> rows = new List<List<string>>();
            List<string> columns = new List<string>();
            for (int i = 0; i < rowNum; i++)
            {
                List<string> col = new List<string>();
                for (int j = 0; j < colNum; j++)
                {
                    col.Add(string.Empty);
                    columns.Add(string.Empty);
                }
                rows.Add(col);
            }
            swModel.MainTitle = string.Empty;
            swModel.Rows = rows;
            swModel.Columns = columns;
            return swModel;
        }
        /// <summary>
        /// 初始化基础Panel
        /// </summary>
        private void InitPanel()
        {
            // Gives the outer panel's first row a star weight equal to the template row count.
            this.panel.RowDefinitions[0].Height = new GridLength(this.rowNum, GridUnitType.Star);
        }
        /// <summary>
        /// 初始化表格
        /// </summary>
        private void InitTable()
        {
            for (int i = 0; i < this.rowNum; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                // "30%" becomes 0.3 star; a value without "%" gets 0.1 star; a percentage that
                // fails to parse or is not positive keeps the default height.
                string sHeight = MeetingTableHelper.GetCellStyle(this.programContent, i, 0, "height");
                if (sHeight.Contains("%"))
                {
                    double ph = 0;
                    double.TryParse(sHeight.Replace("%", ""), out ph);
                    if (!double.IsNaN(ph) && ph > 0)
                    {
                        rowDefinition.Height = new GridLength(ph / 100, GridUnitType.Star);
                    }

                }
                else
                {
                    rowDefinition.Height = new GridLength(0.1, GridUnitType.Star);
                }
                this.context.RowDefinitions.Add(rowDefinition);
            }
            for (int i = 0; i < this.colNum; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();

                // Column width uses the same rule, read from the header cell of that column.
                string sWidth = MeetingTableHelper.GetCellStyle(this.programContent, 0, i, "width");
                if (sWidth.Contains("%"))
                {
                    double pw = 0;
                    double.TryParse(sWidth.Replace("%", ""), out pw);
                    if (!double.IsNaN(pw) && pw > 0)
                    {
                        columnDefinition.Width = new GridLength(pw / 100, GridUnitType.Star);
                    }
                }
                else
                {
                    columnDefinition.Width = new GridLength(0.1, GridUnitType.Star);
                }
                this.context.ColumnDefinitions.Add(columnDefinition);
            }
            double weight = MeetingTableHelper.GetCellBorderWeight(this.programContent);
            this.tableCols = new List<BorderTextElement>();
            for(int i=0;i<this.colNum;i++)
            {
                BorderTextElement cell = new BorderTextElement();

                // Header cells draw every edge except the right one, which only the last column
                // draws.
                double right = 0d;
                if (i + 1 == this.colNum)
                {
                    right = weight;
                }
                cell.Foreground = MeetingTableHelper.GetCellForeground(this.programContent, 0, i);
                cell.Background = MeetingTableHelper.GetCellBackground(this.programContent, 0, i);
                cell.TextFontSize = MeetingTableHelper.GetCellFontSize(this.programContent, 0, i);
                cell.Border = new Thickness(weight, weight, right, weight);
                cell.ItemBrush = MeetingTableHelper.GetCellBorder(this.programContent);
                cell.TextAlign = MeetingTableHelper.GetCellTextAlign(this.programContent, 0, i);
                cell.IsBold = MeetingTableHelper.IsBold(this.programContent, 0, i);
                cell.IsItalic = MeetingTableHelper.IsItalic(this.programContent, 0, i);
                cell.IsUnderline = MeetingTableHelper.IsUnderline(this.programContent, 0, i);
                // Header cells neither scroll nor rescale their font.
                cell.IsScroll = false;
                cell.IsFixFontSize = true;
                this.tableCols.Add(cell);
                this.context.Children.Add(cell);
                Grid.SetColumn(cell, i);
            }
            this.tableRows = new List<List<BorderTextElement>>();
            // Body cells start at grid row 1, and tableRows[i - 1] holds grid row i, so tableRows
            // has rowNum - 1 entries.
            for (int i = 1; i < this.rowNum; i++)
            {
                List<BorderTextElement> rowBorderList = new List<BorderTextElement>();
                for (int j= 0; j < this.colNum; j++)
                {
                    BorderTextElement cell = new BorderTextElement();

                    // Body cells draw no top edge and rely on the bottom edge of the row above.
                    double top = 0d;
                    double right = 0d;
                    if (j + 1 == this.colNum)
                    {
                        right = weight;
                    }
                    cell.Foreground = MeetingTableHelper.GetCellForeground(this.programContent, i, j);
                    cell.Background = MeetingTableHelper.GetCellBackground(this.programContent, i, j);
                    cell.TextFontSize = MeetingTableHelper.GetCellFontSize(this.programContent, i, j);
                    cell.Border = new Thickness(weight, top, right, weight);
                    cell.ItemBrush = MeetingTableHelper.GetCellBorder(this.programContent);
                    cell.TextAlign = MeetingTableHelper.GetCellTextAlign(this.programContent, i, j);
                    cell.IsBold = MeetingTableHelper.IsBold(this.programContent, i, j);
                    cell.IsItalic = MeetingTableHelper.IsItalic(this.programContent, i, j);
                    cell.IsUnderline = MeetingTableHelper.IsUnderline(this.programContent, i, j);
                    rowBorderList.Add(cell);
                    this.context.Children.Add(cell);
                    Grid.SetRow(cell, i);
                    Grid.SetColumn(cell, j);
                }
                this.tableRows.Add(rowBorderList);
            }
            this.indexPage = 0;
            // With fewer than two template rows there are no body rows, so pageCount is not
            // computed and paging has nothing to fill.
            if (this.rowNum < 2)
            {
                return;
            }
            // Ceiling division of the data rows (model row 0 is the header) by the body rows per
            // page. For example, 10 bookings give 11 model rows, and with 4 template rows 10 / 3 =
            // 3 remainder 1, so there are 4 pages. The blank model for an empty list gives exactly
            // 1 page.
            this.pageCount = (this.model.Rows.Count - 1) / (this.rowNum - 1);
            if ((this.model.Rows.Count - 1) % (this.rowNum - 1) != 0)
            {
                this.pageCount++;
            }
        }
        private void InsertTitle()
        {
            for (int i = 0; i < this.colNum; i++)
            {
                bool hasTitle = false;
                // model.Columns[i] is used only when index i + 1 is also in the list and the entry
                // is non-empty; otherwise the header text comes from template row 0. In a
                // converted model the first colNum entries of Columns are those same template
                // texts.
                if ((i + 1) < this.model.Columns.Count)
                {
                    string title = this.model.Columns[i];
                    if (!string.IsNullOrEmpty(title))
                    {
                        hasTitle = true;
                        this.tableCols[i].Text = title;
                    }
                }
                if (!hasTitle)
                {
                    this.tableCols[i].Text = MeetingTableHelper.GetCellAttribute(this.programContent, 0, i, "text");
                }
              
            }
        }
        /// <summary>
        /// 将数据插入到表格
        /// </summary>
        private void InsertRow()
        {
            // Page p shows model rows from p × (rowNum - 1) + 1 onward; with 4 template rows, page
            // 1 shows model rows 4 to 6, and rows past the end are blank.
            int index = this.indexPage * (this.rowNum - 1);
            for (int i = 0; i < this.rowNum - 1; i++)
            {
                int rowIndex = index + i + 1;
                for (int j = 0; j < this.colNum; j++)
                {
                    if (rowIndex < this.model.Rows.Count)
                    {
                        this.tableRows[i][j].Text = this.model.Rows[rowIndex][j];
                    }
                    else
                    {
                        this.tableRows[i][j].Text = "";
                    }
                }
            }
        }
        /// <summary>
        /// 初始化基础表格数据
        /// </summary>
        private void InitData()
        {
            this.InsertTitle();
            this.InsertRow();
            this.timer = new DispatcherTimer();
            // The interval is built from whole seconds only.
            this.timer.Interval = new TimeSpan(0, 0, this.timerSpan);
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }
        private bool TryConvertToSWData(List<Booking> list,out SWDataTableModel swData)
        {
            bool converted = false;
            swData = new SWDataTableModel { };
            try
            {
                List<string> mainTitle = new List<string>();
                List<List<string>> rows = new List<List<string>>();
                List<string> title = new List<string>();
                // Model row 0 repeats the template header text so that data rows start at index 1,
                // which is what pageCount and InsertRow expect.
                for (int j = 0; j < this.colNum; j++)
                {
                    string sText = MeetingTableHelper.GetCellAttribute(this.programContent, 0, j, "text");
                    mainTitle.Add(sText);
                    title.Add(sText);
                }
                rows.Add(title);
                for (int i = 0; i < list.Count; i++)
                {
                    string sValue = "";
                    List<string> rowList = new List<string>();
                    Booking item = list[i];
                    for (int j = 0; j < this.colNum; j++)
                    {
                        sValue = "";
                        // The property for column j comes from the header cell, so every booking
                        // row uses the same column mapping.
                        string sName = MeetingTableHelper.GetCellAttribute(this.programContent, 0, j, "name");
                        if (!string.IsNullOrEmpty(sName))
                        {
                            // Properties are matched by name, ignoring case; a name with no
                            // matching property leaves the value empty.
                            PropertyInfo[] props = item.GetType().GetProperties();
                            foreach (var prop in props)
                            {
                                if (prop.Name.ToLower() == sName.ToLower())
                                {
                                    object val = prop.GetValue(item, null);
                                    if (val == null)
                                    {
                                        sValue = string.Empty;
                                    }
                                    else if (prop.PropertyType == typeof(DateTime))
                                    {
                                        // DateTime values are turned into a string, parsed back
                                        // and formatted with defaultTimeFormat; a failed parse
                                        // formats MinValue instead.
                                        DateTime tempTime = DateTime.MinValue;
                                        DateTime.TryParse(val.ToString(), out tempTime);
                                        sValue = tempTime.ToString(this.defaultTimeFormat);
                                    }
                                    else
                                    {
                                        sValue = val.ToString();
                                    }
                                }
                            }
                        }
                        // Columns ends up holding the header texts followed by every booking
                        // value, row by row.
                        mainTitle.Add(sValue);
                        rowList.Add(sValue);
                    }
                    rows.Add(rowList);
                }
                swData.Columns = mainTitle;
                swData.Rows = rows;
                converted = true;
            }
            catch
            {
            }
            // Returns false when any step threw; swData is then the fresh model, without Rows or
            // Columns assigned here.
            return converted;
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Advances one page and wraps at pageCount; with 0 or 1 pages, page 0 is simply
            // redrawn.
            this.indexPage += 1;
            if (this.indexPage >= this.pageCount)
            {
                this.indexPage = 0;
            }
            this.InsertRow();
        }
        
        /// <summary>
        /// 控件加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Cells must exist and pageCount must be set before InitData writes the first page and
            // starts the timer.
            this.InitPanel();
            this.InitTable();
            this.InitData();
        }

    }
}
