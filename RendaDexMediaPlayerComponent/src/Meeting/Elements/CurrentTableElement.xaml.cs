/*
 * Renders one Booking as a fixed grid whose shape and styling come from an HTML-like table
 * template. Each tr becomes a grid row; column 0 shows the template's label text, and the other
 * columns show booking properties chosen by each template cell's name attribute. The constructor
 * parses the template to count rows and columns and builds an SWDataTableModel, either blank or
 * filled from the booking by reflection. Nothing is laid out until the Loaded event, when
 * Control_Loaded sizes the panel, creates the row and column definitions and the cells, and then
 * copies the model text into them. That order matters because InitData writes into cells that
 * InitTable creates.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.PlayerComponent.Component.Meeting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace RendaDex.Media.PlayerComponent.Meeting.Elements
{
    /// <summary>
    /// CurrentTableElement.xaml 的交互逻辑
    /// </summary>
    public partial class CurrentTableElement : UserControl
    {
        private Size tableSize;
        private SWDataTableModel model;
        /// <summary>
        /// Not filled in this class; the cells are kept in tableRows, indexed [row][column] to
        /// match their grid positions.
        /// </summary>
        private List<BorderTextElement> tableCols;
        private List<List<BorderTextElement>> tableRows;
        /// <summary>
        /// Template markup with "&lt;br /&gt;" removed; every MeetingTableHelper style and
        /// attribute lookup reads from this string.
        /// </summary>
        private string programContent;
        private int rowNum;
        private int colNum;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="booking"></param>
        /// <param name="content"></param>
        /// <param name="tableSize"></param>
        public CurrentTableElement(Booking booking, string content, Size tableSize)
        {
            this.InitializeComponent();
            this.programContent = content;
            if (!string.IsNullOrEmpty(this.programContent))
            {
                // Line breaks are stripped before parsing, and the stripped copy is also the one
                // the helpers read later.
                this.programContent = this.programContent.Replace("<br />", "");
                XDocument doc = XDocument.Parse(this.programContent);
                int trCount = doc.Descendants("tr").Count();
                // The column count assumes every row has the same number of cells; for example, 3
                // tr and 12 td give 4 columns. Empty content leaves both counts at 0, so no grid
                // rows or columns are built.
                int tdCount = doc.Descendants("td").Count() / trCount;
                this.rowNum = trCount;
                this.colNum = tdCount;
            }
            SWDataTableModel dataModel = new SWDataTableModel();
            // A null booking gives an all-empty model, so even the label column shows blank text.
            if (booking == null)
            {
                dataModel = this.CreateEmptySWDataTableModel(this.rowNum, this.colNum);
            }
            else
            {
                // The success flag is not checked; if conversion throws, the model is the fresh
                // SWDataTableModel created at the start of TryConvertToSWData.
                this.TryConvertToSWData(booking, out dataModel);
            }
            this.model = dataModel;
            this.tableSize = tableSize;
        }
        /// <summary>
        /// Rows gets rowNum lists of colNum empty strings, and Columns gets one flat list of rowNum
        /// × colNum empty strings; for example, 2 × 3 gives 6 entries.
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
            // Gives the outer panel's first row a star weight equal to the row count; for example,
            // 5 template rows give 5*.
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
                // Row height comes from the first cell's height style, so "25%" becomes 0.25 star.
                // A value without "%" gets 0.1 star, while a percentage that fails to parse or is
                // not positive leaves the RowDefinition default.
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

                // Column width follows the same rule, read from the first row's cell in that
                // column.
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
            this.tableRows = new List<List<BorderTextElement>>();
            for (int i = 0; i < this.rowNum; i++)
            {
                List<BorderTextElement> rowBorderList = new List<BorderTextElement>();
                for (int j = 0; j < this.colNum; j++)
                {
                    BorderTextElement cell = new BorderTextElement();
                    // The label column neither scrolls nor rescales its font.
                    if (j == 0)
                    {
                        cell.IsScroll = false;
                        cell.IsFixFontSize = true;
                    }

                    // Each cell draws its left and bottom edges; only the top row adds a top edge
                    // and only the last column adds a right edge, so each shared edge is drawn by
                    // just one of the two cells.
                    double top = 0d;
                    double right = 0d;
                    if (i == 0)
                    {
                        top = weight;
                    }
                    if (j + 1 == this.colNum)
                    {
                        right = weight;
                    }
                    cell.Foreground = MeetingTableHelper.GetCellForeground(this.programContent, i, j);
                    cell.Background = MeetingTableHelper.GetCellBackground(this.programContent, i, j);
                    cell.TextFontSize = MeetingTableHelper.GetCellFontSize(this.programContent, i, j);
                    cell.FontSize = MeetingTableHelper.GetCellFontSize(this.programContent, i, j);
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
        }
        private void InsertTitle()
        {
            for (int i = 0; i < this.rowNum; i++)
            {

                // Relies on the model having at least rowNum rows, which both model builders
                // produce.
                this.tableRows[i][0].Text = this.model.Rows[i][0];

            }
        }
        /// <summary>
        /// 将数据插入到表格
        /// </summary>
        private void InsertRow()
        {
            for (int i = 0; i < this.rowNum; i++)
            {
                // Starts at column 1 because column 0 holds the labels; any row the model lacks is
                // shown empty.
                for (int j = 1; j < this.colNum; j++)
                {
                    if (i < this.model.Rows.Count)
                    {
                        this.tableRows[i][j].Text = this.model.Rows[i][j];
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
        }
        /// <summary>
        /// Builds one model row per template row, and Columns collects the same values flattened
        /// row by row.
        /// </summary>
        private bool TryConvertToSWData(Booking booking, out SWDataTableModel swData)
        {
            bool converted = false;
            swData = new SWDataTableModel { };
            try
            {
                List<string> mainTitle = new List<string>();
                List<List<string>> rows = new List<List<string>>();
                for (int idx = 0; idx < this.rowNum; idx++)
                {
                    string sValue = "";
                    List<string> rowList = new List<string>();
                    for (int j = 0; j < this.colNum; j++)
                    {
                        sValue = "";
                        if (j == 0)
                        {
                            // Column 0 takes the template cell's text attribute as the row's
                            // label.
                            string sText = MeetingTableHelper.GetCellAttribute(this.programContent, idx, 0, "text");
                            mainTitle.Add(sText);
                            rowList.Add(sText);
                        }
                        else
                        {
                            string sName = MeetingTableHelper.GetCellAttribute(this.programContent, idx, j, "name");
                            if (!string.IsNullOrEmpty(sName))
                            {
                                // The cell's name attribute is matched against the booking's
                                // public properties, ignoring case; a name with no matching
                                // property leaves the value empty.
                                PropertyInfo[] props = booking.GetType().GetProperties();
                                foreach (var prop in props)
                                {
                                    if (prop.Name.ToLower() == sName.ToLower())
                                    {
                                        object val = prop.GetValue(booking, null);
                                        if (val == null)
                                        {
                                            sValue = string.Empty;
                                        }
                                        else if (prop.PropertyType == typeof(DateTime))
                                        {
                                            // DateTime values are turned into a string, parsed
                                            // back and formatted as HH:mm:ss; if that parse fails,
                                            // MinValue yields "00:00:00".
                                            DateTime tempTime = DateTime.MinValue;
                                            DateTime.TryParse(val.ToString(), out tempTime);
                                            sValue = tempTime.ToString("HH:mm:ss");
                                        }
                                        else
                                        {
                                            sValue = val.ToString();
                                        }
                                    }
                                }
                            }
                            mainTitle.Add(sValue);
                            rowList.Add(sValue);
                        }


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
        /// <summary>
        /// 控件加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel and cells must exist before InitData writes text into tableRows.
            this.InitPanel();
            this.InitTable();
            this.InitData();
        }

    }
}
