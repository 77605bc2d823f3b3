/*
 * Displays called queue tickets as rows of text in a StackPanel. Each row is parsed from XAML that
 * the configured synthesize block builds from a name, ticket, window number and window name.
 * Prepare reads the element's properties and background and, when flip-over is on, creates a timer
 * whose ticks page through queueList; Play, Pause and Stop start, stop and hide that paging.
 * SetCallText adds or replaces a row through ModifySpList_Call, updating both queueList and the
 * panel, then starts a background thread that posts alternating highlighted and plain versions of
 * that row to the dispatcher. Rows are found again through the name "A" plus the ticket number,
 * registered on the panel.
 */
namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Panel-based player element whose Children hold only the StackPanel spList, because Prepare
    /// and timer_Tick clear Children before adding a panel.
    /// </summary>
    [Description("throughscreencallinfo")]
    public class ThroughQueuesynthesize : RendaDex.Media.PlayerComponent.Implements.BaseElementView
    {
        /// <summary>
        /// Called entries in the order ListAdd appended them. ModifySpList_Call drops a window's
        /// earlier entry before adding its new ticket, and treats index 0 as the oldest row when it
        /// must evict one.
        /// </summary>
        private List<QueueMode.QueueList> queueList = new List<QueueMode.QueueList>();
        /// <summary>
        /// Created only when isFlipOver is set, so every use checks it for null; its ticks page
        /// through queueList.
        /// </summary>
        private DispatcherTimer timer;
        private DispatcherTimer twinkleTimer;
        private RendaDex.Media.Model.Other.ElementStatus CurrentStatus;
        private RendaDex.Media.Model.ProgramData.ElementData data;
        /// <summary>
        /// Parsed from propertyData in Prepare. The other methods read row limits, placeholder
        /// lengths, blink settings and the synthesize block from it, so they depend on Prepare
        /// having run first.
        /// </summary>
        private QueueMode.Zonghe_properties QueueObj;
        /// <summary>
        /// Holds the most recent entry made by ListAdd; the same object is also in queueList.
        /// </summary>
        private QueueMode.QueueList list = new QueueMode.QueueList();
        /// <summary>
        /// Panel holding the rows and the namescope in which each row is registered as "A" plus its
        /// ticket. timer_Tick swaps in a fresh panel, and later calls work on that new one.
        /// </summary>
        private StackPanel spList;
        private Process currentProcess;
        /// <summary>
        /// Zero-based page shown by the last tick; it is incremented before use, so the first tick
        /// shows page 1.
        /// </summary>
        private int index;
        /// <summary>
        /// Last blink thread started; each SetCallText call overwrites it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Full background image path, set only when the file exists; Play skips the brush while it
        /// is null.
        /// </summary>
        private string background;
        private bool flag;

        public ThroughQueuesynthesize()
        {
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            //循环逻辑
            try
            {
                // Page count is the ceiling of entries over rows per page: 7 entries at 3 rows
                // gives 7 / 3 = 2, plus one for the remainder 1, so 3 pages. A MaxCallShowCount of
                // 0 throws here and the catch below swallows it.
                int pageCount = queueList.Count / QueueObj.MaxCallShowCount;
                if (queueList.Count % QueueObj.MaxCallShowCount > 0)
                { pageCount++; }
                // Paging only runs when the entries do not fit on one page; otherwise the panel
                // built by ModifySpList_Call stays as it is.
                if (queueList.Count > QueueObj.MaxCallShowCount)
                {
                    // The new panel replaces the old one, so the previous page's rows and their
                    // registered names are discarded with it.
                    spList = new StackPanel();
                    spList.Width = element.width;
                    spList.Height = element.height;
                    spList.HorizontalAlignment = HorizontalAlignment.Center;
                    spList.VerticalAlignment = VerticalAlignment.Center;
                    this.Children.Clear();
                    this.Children.Add(spList);
                    // With 3 pages the index cycles 1, 2, 0, 1 and so on.
                    index++;
                    if (index >= pageCount)
                    { index = 0; }
                    for (int i = 0; i < QueueObj.MaxCallShowCount; i++)
                    {
                        string queueNumber = "";
                        // j is the one-based position in the list for this row: with 3 rows per
                        // page, page 2 covers j = 7, 8, 9, and the loop stops once j passes the
                        // count.
                        var j = index * QueueObj.MaxCallShowCount + i + 1;
                        if (j > queueList.Count) { break; }
                        string SynthesisStr = "";
                        // With InsertStart, positions are shifted by the remainder Count %
                        // MaxCallShowCount and wrapped by Count. With 7 entries and 3 rows, page 0
                        // shows entries 1 to 3, page 1 shows 4 to 6 and page 2 shows entry 0, so
                        // full pages group the most recently added entries.
                        if (QueueObj.InsertStart)
                        {
                            if (index == 0)
                            {
                                SynthesisStr = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[queueList.Count % QueueObj.MaxCallShowCount + i].Name, queueList[queueList.Count % QueueObj.MaxCallShowCount + i].QueueNumber,
                                queueList[queueList.Count % QueueObj.MaxCallShowCount + i].WinNumber, queueList[queueList.Count % QueueObj.MaxCallShowCount + i].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                                queueNumber = queueList[queueList.Count % QueueObj.MaxCallShowCount + i].QueueNumber;
                            }
                            else
                            {
                                // For the last page in that example, j = 7 gives (1 + 7 - 1) % 7 =
                                // 0, wrapping back to the first entry.
                                SynthesisStr = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[(queueList.Count % QueueObj.MaxCallShowCount + j - 1) % queueList.Count].Name, queueList[(queueList.Count % QueueObj.MaxCallShowCount + j - 1) % queueList.Count].QueueNumber,
                                queueList[(queueList.Count % QueueObj.MaxCallShowCount + j - 1) % queueList.Count].WinNumber, queueList[(queueList.Count % QueueObj.MaxCallShowCount + j - 1) % queueList.Count].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                                queueNumber = queueList[(queueList.Count % QueueObj.MaxCallShowCount + j - 1) % queueList.Count].QueueNumber;
                            }
                        }
                        else
                        {
                            // Without InsertStart entries show in list order, j - 1 being the
                            // zero-based index.
                            SynthesisStr = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[j - 1].Name, queueList[j - 1].QueueNumber,
                            queueList[j - 1].WinNumber, queueList[j - 1].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                            queueNumber = queueList[j - 1].QueueNumber;
                        }
                        // An empty synthesized string ends the tick, leaving rows already added to
                        // this page in place.
                        if (string.IsNullOrEmpty(SynthesisStr))
                        {
                            return;
                        }
                        TextBlock textBlock = null;
                        textBlock = GetTextBlockFromContent(SynthesisStr, true);
                        // A row already registered under this ticket is removed first, because
                        // registering the same name twice in one namescope throws.
                        TextBlock tx = spList.FindName("A" + queueNumber) as TextBlock;
                        if (tx != null)
                        {
                            spList.Children.Remove(tx);
                            spList.UnregisterName("A" + queueNumber);
                        }
                        // The "A" prefix keeps the name starting with a letter, as WPF element
                        // names require, even when ticket numbers begin with a digit.
                        textBlock.Name = "A" + queueNumber;
                        spList.RegisterName("A" + queueNumber, textBlock);
                        // When called with the integer 1 as sender instead of by the timer, the
                        // row for the last entry (j equal to Count) is left off; timer ticks add
                        // every row.
                        if (sender.Equals(1))
                        {
                            if (j != queueList.Count)
                            {
                                if (QueueObj.InsertStart)
                                {
                                    // Inserting each row at index 0 stacks later rows above
                                    // earlier ones.
                                    spList.Children.Insert(0, textBlock);
                                    spList.UpdateLayout();
                                }
                                else
                                {
                                    spList.Children.Add(textBlock);
                                    spList.UpdateLayout();
                                }
                            }
                        }
                        else
                        {
                            if (QueueObj.InsertStart)
                            {
                                spList.Children.Insert(0, textBlock);
                                spList.UpdateLayout();
                            }
                            else
                            {
                                spList.Children.Add(textBlock);
                                spList.UpdateLayout();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public override void Prepare()
        {
            try
            {
                // Reads id, type, property JSON and background path from the element's data.
                data = element.ElementData;
                CurrentStatus = new RendaDex.Media.Model.Other.ElementStatus();
                CurrentStatus.ID = data["id"];
                CurrentStatus.Typename = data["type"];
                string propertyData = data["propertyData"];
                string bgData = element.ElementData["background"];
                if (!string.IsNullOrEmpty(bgData))
                {
                    // The relative background path becomes a backslash path under the provider's
                    // file prefix. It is pooled and kept only if the file exists, so a missing
                    // image simply leaves no background.
                    bgData = bgData.Replace("/", "\\");
                    bgData = element.DataProvider.FilePrefix + bgData;
                    if (System.IO.File.Exists(bgData))
                    {
                        RendaDex.Media.PlayerComponent.Util.BitmapPool.RegisterBitmap(bgData);
                        background = bgData;
                    }
                }
                QueueObj = new QueueMode.Zonghe_properties();
                QueueObj.ParseJson(propertyData);
                // The timer starts at a 2-second interval and is then given PageInterval
                // milliseconds, so the configured page interval is the one that stays. Paging can
                // begin here, before Play is called.
                if (QueueObj.isFlipOver)
                {
                    timer = new DispatcherTimer();
                    timer.Tick += new EventHandler(timer_Tick);
                    int tickInterval = 2;
                    timer.Interval = new TimeSpan(0, 0, tickInterval);
                    timer.Start();
                    timer.Interval = TimeSpan.FromMilliseconds(QueueObj.PageInterval);
                }
                // The initial empty panel becomes the only child; ModifySpList_Call fills it as
                // calls arrive.
                spList = new StackPanel();
                spList.Width = element.width;
                spList.Height = element.height;
                spList.HorizontalAlignment = HorizontalAlignment.Center;
                spList.VerticalAlignment = VerticalAlignment.Center;
                this.Children.Clear();
                this.Children.Add(spList);

                base.Prepare();
            }
            catch (Exception ex)
            {
                // Any failure, including bad property JSON, is logged and leaves the steps after
                // it undone, such as creating spList.
                RendaDex.Media.Constant.NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// 修改排队列表窗口
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="winnumber"></param>
        /// <param name="winname"></param>
        public void SetCallText(string ticket, string winnumber, string winname)
        {
            // Passes "0" as the name. The row is added or replaced before the thread starts, and
            // the returned TextBlock is what the blink thread removes on its first step.
            TextBlock textBlock = ModifySpList_Call(QueueObj.Synthesize, "0", ticket, winnumber, winname);
            // The thread gets the call's fields as a ZXData entity in slot 0 and the new row in
            // slot 1; ThreadRun reads them back by position.
            List<object> list = new List<object>();
            QueueMode.ZXData entity = new QueueMode.ZXData();
            entity.AliasName = winname;
            entity.kindNum = "0";
            entity.TickNum = ticket;
            entity.WinNum = winnumber;
            entity.State = QueueMode.zx_State.W;
            list.Add(entity);
            list.Add(textBlock);
            // One background thread per call, so a still-blinking thread does not keep the process
            // alive. It only sleeps and posts work, and the UI changes run on the dispatcher.
            thread = new Thread(new ParameterizedThreadStart(ThreadRun));
            thread.IsBackground = true;
            thread.Start(list);
        }

        /// <summary>
        /// 线程方法(闪烁方式)
        /// </summary>
        /// <param name="obj"></param>
        private void ThreadRun(object obj)
        {
            // The lock is taken on the list this call received, which SetCallText creates fresh
            // each time.
            lock (obj)
            {
                try
                {
                    int count = QueueObj.BlinkCount;//闪烁次数
                    string color = QueueObj.BlinkColor;
                    // Relies on the entity's ToString giving comma-separated name, window number,
                    // ticket and window name in that order. Fewer than four fields throws, and the
                    // general catch logs it.
                    string[] fields = ((List<object>)obj)[0].ToString().Split(',');//参数记录
                    string ticketNumber = fields[2];
                    string winnumber = fields[1];
                    string winName = fields[3];
                    string name = fields[0];

                    TextBlock tx = (TextBlock)((List<object>)obj)[1];//原始块
                    List<TextBlock> txList = new List<TextBlock>();
                    double twinkleTime = QueueObj.BlinkInterval / 1000.0;//闪烁间隔时间
                    // Two steps per blink: even steps render the row in BlinkColor and odd steps
                    // render it plain, so the last step leaves the normal look. A BlinkCount of 3
                    // gives 6 steps.
                    foreach (int i in System.Linq.Enumerable.Range(0, count * 2))
                    {
                        // Work is posted to the dispatcher because this code runs off the UI
                        // thread. Posted actions run in order, so when step i runs, step i - 1 has
                        // already put its block into txList for removal.
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            string str = "";
                            if (i % 2 == 0)//偶数种换颜色
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitChangeColor(name, ticketNumber, winnumber, color, winName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                            }
                            else
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(name, ticketNumber, winnumber, winName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                            }
                            TextBlock textBlock = GetTextBlockFromContent(str, true);
                            if (QueueObj.InsertStart)
                            {
                                // Step 0 removes the row made by ModifySpList_Call; each later
                                // step removes the block the previous step inserted.
                                if (i == 0)
                                {
                                    spList.Children.Remove(tx);
                                }
                                else
                                {
                                    spList.Children.Remove(txList[i - 1]);
                                }
                                // A block still holding this ticket's name, for instance from a
                                // paging tick, is removed and unregistered before the new block
                                // takes the name.
                                TextBlock existingBlock = spList.FindName("A" + ticketNumber) as TextBlock;
                                if (existingBlock != null)
                                {
                                    spList.Children.Remove(existingBlock);
                                    spList.UnregisterName("A" + ticketNumber);
                                }
                                textBlock.Name = "A" + ticketNumber;
                                spList.RegisterName("A" + ticketNumber, textBlock);
                                spList.Children.Insert(0, textBlock);
                                txList.Add(textBlock);
                            }
                            else
                            {
                                // In this layout the replacement block is added at the end of the
                                // panel, so the blinking row moves to the bottom.
                                if (i == 0)
                                {
                                    spList.Children.Remove(tx);
                                }
                                else
                                {
                                    spList.Children.Remove(txList[i - 1]);
                                }
                                TextBlock existingBlock = spList.FindName("A" + ticketNumber) as TextBlock;
                                if (existingBlock != null)
                                {
                                    spList.Children.Remove(existingBlock);
                                    spList.UnregisterName("A" + ticketNumber);
                                }
                                textBlock.Name = "A" + winnumber;
                                spList.RegisterName("A" + ticketNumber, textBlock);
                                spList.Children.Add(textBlock);
                                txList.Add(textBlock);
                            }
                            spList.UpdateLayout();
                        }));
                        // Each step waits one second plus BlinkInterval: a BlinkInterval of 500
                        // gives 1.5 seconds per step, so 3 blinks take about 9 seconds.
                        Thread.Sleep(TimeSpan.FromSeconds(1 + twinkleTime));
                    }
                }
                catch (ThreadAbortException)
                {
                    // A thread abort ends the blink without logging.
                    return;
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException also ends the blink without logging; other
                    // exceptions are logged below.
                    return;
                }
                catch (Exception ex)
                {
                    LogManger.log.Error(ex);
                }
                finally
                {
                    // Memory is flushed after every blink run, whether it finished, stopped early
                    // or failed.
                    RendaDex.Media.Constant.system_clear.FlushMemory();
                }
            }
        }

        /// <summary>
        /// Wraps the synthesized content in a TextBlock element in the WPF presentation namespace
        /// and parses it with XamlReader, so content must be valid XAML inner content. Any parse
        /// failure yields an empty TextBlock instead of an exception.
        /// </summary>
        private TextBlock GetTextBlockFromContent(string content, bool isCall)
        {
            try
            {
                object obj = null;
                if (isCall)
                {
                    int height = 0;
                    string xaml = "";
                    // Each call row gets an equal share of the panel height: 300 high with 4 rows
                    // gives 75. If the share truncates to 0 (height 3, 5 rows), the full height is
                    // used; with a height or row count of 0 the height stays 0.
                    if (spList.Height != 0 && QueueObj.MaxCallShowCount != 0)
                    {
                        height = (int)spList.Height / QueueObj.MaxCallShowCount;
                        if (height <= 0)
                        {
                            height = (int)spList.Height;
                        }
                    }
                    // Alignment comes from the first line of the synthesize block: "left",
                    // "right", and anything else centers.
                    string align = QueueObj.Synthesize.Lines[0].Align;
                    if (align == "left")
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'  Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Left\">{0}</TextBlock>"
                                    , content, height);
                    }
                    else if (align == "right")
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\">{0}</TextBlock>"
                                    , content, height);
                    }
                    else
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">{0}</TextBlock>"
                                    , content, height);
                    }
                    obj = XamlReader.Load(new XmlTextReader(new StringReader(xaml)));
                }
                else
                {
                    // The non-call layout has no fixed height and sits at the top left; the
                    // callers shown all pass true.
                    string xmlStr = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'  Background=\"Transparent\" VerticalAlignment=\"Top\" HorizontalAlignment=\"Left\">{0}</TextBlock>"
                                , content);
                    obj = XamlReader.Load(new XmlTextReader(new StringReader(xmlStr)));
                }
                return (TextBlock)obj;
            }
            catch (Exception ex)
            {
                return new TextBlock();
            }
        }

        /// <summary>
        /// 往集合中添加队列编号
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tickNum"></param>
        public void ListAdd(string name, string tickNum, string winNum, string winName)
        {
            // A new entry object is appended each time with no duplicate check; ModifySpList_Call
            // removes the window's earlier entry before calling this.
            list = new QueueMode.QueueList();
            list.Name = name;
            list.WinNumber = winNum;
            list.QueueNumber = tickNum;
            list.WinName = winName;
            queueList.Add(list);
        }

        /// <summary>
        ///获取集合中子控件名称
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            // Walks the visual tree depth first, adding each child of type T and then its matching
            // descendants, in visit order.
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child));
            }
            return childList;
        }

        /// <summary>
        /// 修改面板
        /// </summary>
        /// <param name="block"></param>
        /// <param name="name"></param>
        /// <param name="tickNum"></param>
        /// <param name="winNum"></param>
        /// <param name="winName"></param>
        /// <returns></returns>
        private TextBlock ModifySpList_Call(QueueMode.qBlock block, string name, string tickNum, string winNum, string winName)
        {
            RendaDex.Media.Constant.NTrace.LogAppMessage("Player", "终端{0}=>Number={1},Window=>{2}", element.DataProvider.DeviceID, tickNum, winNum);
            int MaxRow = QueueObj.MaxCallShowCount;
            int ticketLength = QueueObj.TicketPlaceholderLength;
            int windowLength = QueueObj.WindowPlaceholderLength;
            int WinNameLength = QueueObj.WinNamePlaceholderLength;
            int NameLength = QueueObj.NamePlaceholderLength;
            // The row is built before any change; an empty synthesized string returns null below
            // and leaves the panel and queueList untouched.
            string SynthesisStr = block.ToRunForWPF_nowaitZonghe(name, tickNum, winNum, winName, NameLength, ticketLength, windowLength, WinNameLength);
            TextBlock textBlock = GetTextBlockFromContent(SynthesisStr, true);
            List<TextBlock> txList = GetChildObjects<TextBlock>(spList);
            if (string.IsNullOrEmpty(SynthesisStr))
            {
                return null;
            }
            // A window holds one row. The first entry with the same window number supplies the old
            // ticket whose row is replaced; with no match, oldTickNum falls back to the new
            // ticket.
            int queueListIndex = queueList.FindIndex(x => x.WinNumber == winNum);
            string oldTickNum = queueListIndex >= 0 ? queueList[queueListIndex].QueueNumber : tickNum;
            // Three layouts by current row count: empty panel, full panel (MaxRow rows or more)
            // and partly filled panel.
            if (spList.Children.Count == 0)
            {
                // On an empty panel there is no old row to remove, but the window's old list entry
                // is still dropped.
                if (queueListIndex >= 0)
                {
                    queueList.RemoveAt(queueListIndex);
                    if (txList.Count > 0)
                    {
                        TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                        if (oldBlock != null)
                        {
                            spList.Children.Remove(oldBlock);
                            spList.UnregisterName("A" + oldTickNum);
                        }
                    }
                }
                textBlock.Name = "A" + tickNum;
                // Removing and unregistering a row already named for this ticket avoids the
                // duplicate-name exception from RegisterName.
                TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                if (existingBlock != null)
                {
                    spList.Children.Remove(existingBlock);
                    spList.UnregisterName("A" + tickNum);
                }
                spList.RegisterName("A" + tickNum, textBlock);
                spList.Children.Add(textBlock);
                ListAdd(name, tickNum, winNum, winName);
            }
            else if (spList.Children.Count >= MaxRow)
            {
                // With flip-over a full panel is not trimmed; rows beyond MaxRow stay, and
                // timer_Tick pages through queueList.
                if (QueueObj.isFlipOver)
                {
                    if (QueueObj.InsertStart)
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (txList.Count > 0)
                            {
                                TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + oldTickNum);
                                }
                            }
                        }
                        textBlock.Name = "A" + tickNum;
                        TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                        if (existingBlock != null)
                        {
                            spList.Children.Remove(existingBlock);
                            spList.UnregisterName("A" + tickNum);
                        }
                        spList.RegisterName("A" + tickNum, textBlock);
                        spList.Children.Insert(0, textBlock);
                        ListAdd(name, tickNum, winNum, winName);
                    }
                    else
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (txList.Count > 0)
                            {
                                TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + oldTickNum);
                                }
                            }
                        }
                        textBlock.Name = "A" + tickNum;
                        TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                        if (existingBlock != null)
                        {
                            spList.Children.Remove(existingBlock);
                            spList.UnregisterName("A" + tickNum);
                        }
                        spList.RegisterName("A" + tickNum, textBlock);
                        spList.Children.Add(textBlock);
                        ListAdd(name, tickNum, winNum, winName);
                    }
                }
                else
                {
                    if (QueueObj.InsertStart)
                    {
                        // Without flip-over and with a full panel, a repeat window replaces its
                        // own row. A new window instead evicts the row for queueList[0], the
                        // oldest entry added.
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (txList.Count > 0)
                            {
                                TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + oldTickNum);
                                }
                            }
                            textBlock.Name = "A" + tickNum;
                            TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                            if (existingBlock != null)
                            {
                                spList.Children.Remove(existingBlock);
                                spList.UnregisterName("A" + tickNum);
                            }
                            spList.RegisterName("A" + tickNum, textBlock);
                            spList.Children.Insert(0, textBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                        else
                        {
                            if (txList.Count > 0)
                            {
                                // The oldest entry leaves queueList only if its row is found in
                                // the panel, so list and panel drop it together.
                                TextBlock oldBlock = spList.FindName("A" + queueList[0].QueueNumber) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + queueList[0].QueueNumber);
                                    queueList.RemoveAt(0);
                                }
                            }
                            textBlock.Name = "A" + tickNum;
                            TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                            if (existingBlock != null)
                            {
                                spList.Children.Remove(existingBlock);
                                spList.UnregisterName("A" + tickNum);
                            }
                            spList.RegisterName("A" + tickNum, textBlock);
                            spList.Children.Insert(0, textBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                    }
                    else
                    {
                        // In the non-InsertStart layout, a repeat window's new row still goes to
                        // the top.
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (txList.Count > 0)
                            {
                                TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + oldTickNum);
                                }
                            }
                            textBlock.Name = "A" + tickNum;
                            TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                            if (existingBlock != null)
                            {
                                spList.Children.Remove(existingBlock);
                                spList.UnregisterName("A" + tickNum);
                            }
                            spList.RegisterName("A" + tickNum, textBlock);
                            spList.Children.Insert(0, textBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                        else
                        {
                            if (txList.Count > 0)
                            {
                                TextBlock oldBlock = spList.FindName("A" + queueList[0].QueueNumber) as TextBlock;
                                if (oldBlock != null)
                                {
                                    spList.Children.Remove(oldBlock);
                                    spList.UnregisterName("A" + queueList[0].QueueNumber);
                                    queueList.RemoveAt(0);
                                }
                            }
                            textBlock.Name = "A" + tickNum;
                            TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                            if (existingBlock != null)
                            {
                                spList.Children.Remove(existingBlock);
                                spList.UnregisterName("A" + tickNum);
                            }
                            spList.RegisterName("A" + tickNum, textBlock);
                            // A new window's row goes into the last visible slot: with MaxRow 4
                            // and one row evicted, 3 rows remain and index 3 appends it.
                            spList.Children.Insert(QueueObj.MaxCallShowCount - 1, textBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                    }
                }
            }
            else
            {
                // Below the limit nothing is evicted; only the window's previous row is replaced,
                // and the new row goes to the top or the end depending on InsertStart.
                if (QueueObj.InsertStart)
                {
                    if (queueListIndex >= 0)
                    {
                        queueList.RemoveAt(queueListIndex);
                        if (txList.Count > 0)
                        {
                            TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                            if (oldBlock != null)
                            {
                                spList.Children.Remove(oldBlock);
                                spList.UnregisterName("A" + oldTickNum);
                            }
                        }
                    }
                    textBlock.Name = "A" + tickNum;
                    TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                    if (existingBlock != null)
                    {
                        spList.Children.Remove(existingBlock);
                        spList.UnregisterName("A" + tickNum);
                    }
                    spList.RegisterName("A" + tickNum, textBlock);
                    spList.Children.Insert(0, textBlock);
                    ListAdd(name, tickNum, winNum, winName);
                }
                else
                {
                    if (queueListIndex >= 0)
                    {
                        queueList.RemoveAt(queueListIndex);
                        if (txList.Count > 0)
                        {
                            TextBlock oldBlock = spList.FindName("A" + oldTickNum) as TextBlock;
                            if (oldBlock != null)
                            {
                                spList.Children.Remove(oldBlock);
                                spList.UnregisterName("A" + oldTickNum);
                            }
                        }
                    }
                    textBlock.Name = "A" + tickNum;
                    TextBlock existingBlock = spList.FindName("A" + tickNum) as TextBlock;
                    if (existingBlock != null)
                    {
                        spList.Children.Remove(existingBlock);
                        spList.UnregisterName("A" + tickNum);
                    }
                    spList.RegisterName("A" + tickNum, textBlock);
                    spList.Children.Add(textBlock);
                    ListAdd(name, tickNum, winNum, winName);
                }
            }
            // Forces an immediate layout pass so the panel reflects the change at once.
            spList.UpdateLayout();
            return textBlock;
        }

        #region 播放方法

        // 播放方法
        public override void Play()
        {
            try
            {
                // The background brush is rebuilt from the pooled bitmap on each Play, and the
                // timer resumes paging when flip-over is on.
                if (!String.IsNullOrEmpty(background))
                {
                    ImageSource ic = RendaDex.Media.PlayerComponent.Util.BitmapPool.GetBitmap(background);
                    this.Background = new ImageBrush(ic);
                }
                this.Visibility = Visibility.Visible;
                if (timer != null)
                    timer.Start();
            }
            catch (Exception ex)
            { throw ex; }
        }

        #endregion 播放方法

        #region 暂停方法

        // 暂停方法
        public override void Pause()
        {
            base.Pause();
            // Stopping the timer freezes paging; index is kept, so a later Play continues from the
            // current page.
            if (timer != null)
                timer.Stop();
        }

        #endregion 暂停方法

        #region 停止方法

        // 停止播放
        public override void Stop()
        {
            // Resets status, pauses, stops paging and hides the element. queueList and the panel
            // rows are kept, so a later Play shows them again.
            ResetPlayStatus(ref CurrentStatus);
            base.Pause();
            if (timer != null)
                timer.Stop();
            this.Visibility = Visibility.Hidden;
            if (currentProcess != null && !currentProcess.HasExited)
            {
                currentProcess.Kill();
                currentProcess = null;
            }
        }

        #endregion 停止方法

        #region 释放资源方法

        // 释放资源
        public override void Release()
        {
            // The base release runs first, then Stop, so the timer is stopped and the element
            // hidden.
            base.Release();
            Stop();
        }

        #endregion 释放资源方法
    }
}
