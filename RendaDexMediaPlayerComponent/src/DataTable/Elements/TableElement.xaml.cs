/*
 * Shows a data table as a title block, a grid of cells and a note line, and pages through the rows
 * on a timer. On the first Loaded, InitPanel works out the sizes, InitTable builds the cell grid and counts
 * the pages, and InitData fills in the text and starts a DispatcherTimer. Each tick shows the next
 * page. After the last page the timer is dropped and TableOverEvent fires. Grid row 0 holds the
 * column headers, so each page shows rowNum - 1 data rows, and IsPause switches that same timer
 * off and on.
 */
using RendaDex.Media.Model.Other;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.DataTable.Elements
{
    /// <summary>
    /// TableElement.xaml 的交互逻辑
    /// </summary>
    public partial class TableElement : UserControl
    {
        /// <summary>
        /// Raised once the last page has been on screen for a full interval. It is also raised when
        /// IsPause is cleared after the timer has already been dropped.
        /// </summary>
        public delegate void TableOverDelegate();
        public event TableOverDelegate TableOverEvent;

        bool isPause = false;

        /// <summary>
        /// 是否暂停
        /// </summary>
        public bool IsPause
        {
            get { return isPause; }
            set
            {
                // While the timer exists, pausing only disables it. indexPage keeps its value, so
                // the next tick carries on from the same page.
                if (timer != null)
                {
                    timer.IsEnabled = !value;
                }
                else if (!value && tableRows != null)
                {
                    // A null timer after Loaded means finish has already run.
                    // Unpausing in that state reports the table as over at once.
                    TableOverEvent?.Invoke();
                }
                isPause = value;
            }
        }

        Size tableSize;
        SWDataTableModel model;

        List<BorderTextElement> tableCols;
        /// <summary>
        /// Holds one list per data row. The header row lives in tableCols, so tableRows has rowNum
        /// - 1 entries and tableRows[i] sits in grid row i + 1.
        /// </summary>
        List<List<BorderTextElement>> tableRows;
        DispatcherTimer timer;

        /// <summary>
        /// pageCount and indexPage count pages of rowNum - 1 data rows each.
        /// </summary>
        int pageCount;
        int indexPage;
        int rowNum;
        int colNum;

        double cellWidth;
        double cellHeight;

        int timerSpan;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tableData">表格信息</param>
        /// <param name="rowNum">显示的行数</param>
        /// <param name="timerSpan">滚动时间</param>
        /// <param name="tableSize">表格大小</param>
        public TableElement(SWDataTableModel tableData, int rowNum, int timerSpan, Size tableSize)
        {
            InitializeComponent();

            model = tableData;
            this.rowNum = rowNum;
            this.timerSpan = timerSpan;
            this.tableSize = tableSize;
        }

        /// <summary>
        /// 绘制表格
        /// </summary>
        void InitPanel()
        {
            // Star heights split the control's height in the ratio title : rows : note. The title
            // takes 1.5 shares without a subtitle and 2 with one, and the note takes 2 shares or
            // none.
            double titleRowHeight=1.5;
            int noteRowHeight=0;

            if(!string.IsNullOrWhiteSpace(model.SubTitle))
            {
                titleRowHeight = 2;
            }

            if(!string.IsNullOrWhiteSpace(model.Notes))
            {
                noteRowHeight = 2;
            }

            panel.RowDefinitions[0].Height = new GridLength(titleRowHeight, GridUnitType.Star);
            panel.RowDefinitions[1].Height = new GridLength(rowNum, GridUnitType.Star);
            panel.RowDefinitions[2].Height = new GridLength(noteRowHeight, GridUnitType.Star);

            title.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            // The main title gets 1 share and the subtitle gets the rest, which is 0.5 or 1.
            title.RowDefinitions[1].Height = new GridLength(titleRowHeight-1, GridUnitType.Star);

            colNum = model.Columns.Count;

            double width = tableSize.Width - 20;
            // This is the height of the data area alone. Example: height 600, rowNum 6, with
            // subtitle and notes gives 600 * 6 / (2 + 2 + 6) = 360, so cellHeight is 60. Width
            // 1000 with 4 columns gives (1000 - 20) / 4 = 245.
            double height = tableSize.Height * rowNum / (titleRowHeight + noteRowHeight + rowNum);

            cellWidth = width / colNum;
            cellHeight = height / rowNum;

            // The title and note borders reuse the cell height, so their text scales with the row
            // size. The note gets two cell heights to hold its two wrapped lines.
            mainTitle.BorderSize = new Size(tableSize.Width, cellHeight);
            subTitle.BorderSize = new Size(tableSize.Width-40, cellHeight);
            txtNote.BorderSize = new Size(tableSize.Width, cellHeight*2);
        }

        /// <summary>
        /// 绘制表格
        /// </summary>
        void InitTable()
        {
            for (int i = 0; i < rowNum; i++)
            {
                context.RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 0; i < colNum; i++)
            {
                context.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Header cells sit in grid row 0, keep their text for the whole run and get a tinted
            // background.
            tableCols = new List<BorderTextElement>();
            
            for (int i = 0; i < colNum; i++)
            {
                BorderTextElement cell = new BorderTextElement();

                // Only the first column draws a left edge, and the header row alone draws a top
                // edge. Shared edges are therefore drawn once.
                if (i == 0)
                    cell.Border = new Thickness(1, 1, 1, 1);
                else
                    cell.Border = new Thickness(0, 1, 1, 1);

                cell.BorderSize = new Size(cellWidth, cellHeight);
                cell.Background = new SolidColorBrush(Color.FromRgb(230, 238, 238));

                tableCols.Add(cell);
                context.Children.Add(cell);
                Grid.SetColumn(cell, i);
            }

            tableRows = new List<List<BorderTextElement>>();

            // Starts at 1 because grid row 0 holds the headers.
            for (int j = 1; j < rowNum; j++)
            {
                List<BorderTextElement> rowCells = new List<BorderTextElement>();
                
                for (int i = 0; i < colNum; i++)
                {
                    BorderTextElement cell = new BorderTextElement();
                    if (i == 0)
                        cell.Border = new Thickness(1, 0, 1, 1);
                    else
                        cell.Border = new Thickness(0, 0, 1, 1);

                    cell.BorderSize = new Size(cellWidth, cellHeight);

                    rowCells.Add(cell);
                    context.Children.Add(cell);
                    Grid.SetRow(cell, j);
                    Grid.SetColumn(cell, i);
                }
                tableRows.Add(rowCells);
            }

            indexPage = 0;
            // Ceiling division. Example: 23 rows with rowNum 6 give 23 / 5 = 4 with remainder 3,
            // so 5 pages. An empty Rows list gives 0 pages, and the first tick ends the table.
            pageCount = model.Rows.Count / (rowNum - 1);
            if (model.Rows.Count % (rowNum - 1) != 0)
                pageCount++;
        }

        /// <summary>
        /// 插入表头信息
        /// </summary>
        void InsertTitle()
        {
            mainTitle.Text = model.MainTitle;
            subTitle.Text = model.SubTitle;
            txtNote.LineCount = 2;
            txtNote.IsWrapping = true;
            txtNote.Text = model.Notes;

            for (int i = 0; i < colNum; i++)
            {
                tableCols[i].Text = model.Columns[i];
            }
        }

        /// <summary>
        /// 插入行数据
        /// </summary>
        void InsertRow()
        {
            // First model row on the current page. With 5 rows per page, page 2 starts at 10 and
            // shows rows 10 to 14.
            int currentRowIndex = (indexPage) * (rowNum - 1);

            for (int i = 0; i < rowNum - 1; i++)
            {
                int thisIndex = currentRowIndex + i;
                for (int j = 0; j < colNum; j++)
                {
                    // Rows past the end of the model are blanked, so a short last page shows no
                    // text left over from the page before. Each model row needs at least colNum
                    // entries.
                    if (thisIndex < model.Rows.Count)
                        tableRows[i][j].Text = model.Rows[thisIndex][j];
                    else
                        tableRows[i][j].Text = "";
                }
            }
        }

        /// <summary>
        /// 执行滚动程序
        /// </summary>
        void InitData()
        {
            InsertTitle();
            InsertRow();

            timer = new DispatcherTimer();
            // timerSpan is in whole seconds and sets how long each page stays on screen.
            timer.Interval = new TimeSpan(0, 0, timerSpan);
            timer.Tick += Timer_Tick;
            timer.IsEnabled = !isPause;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // The first page is already shown at load, so the first tick moves on to page 1.
            indexPage++;

            if (indexPage >= pageCount)
            {
                // finish runs before the event, so the timer is already stopped and null when a
                // handler runs, for example one that sets IsPause.
                finish();
                TableOverEvent();
                return;
            }

            InsertRow();
        }

        public void finish()
        {
            if (timer != null)
            {
                timer.Stop();
            }
            // IsPause checks this null reference to tell that the table has finished.
            timer = null;
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (tableRows != null)
                return;
            // Order matters. InitPanel sets colNum and the cell sizes that InitTable uses, and
            // InitTable builds the cells and pageCount that InitData fills and pages through.
            InitPanel();
            InitTable();
            InitData();
        }
    }
}
