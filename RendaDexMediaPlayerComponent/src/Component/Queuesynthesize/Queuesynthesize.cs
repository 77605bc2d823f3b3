/*
 * Displays called queue numbers as a stack of XAML-built text rows, fed by call events from
 * ZXThread. Prepare parses the property JSON into QueueObj, subscribes zx_PickDataEventHandler,
 * starts ZXThread on cfg.zxPort and, when flip-over is on, starts a DispatcherTimer that pages
 * through queueList. ModifySpList_Call applies each state-W call to spList and queueList on the UI
 * thread, and a background ThreadRun then makes that row blink by swapping two renderings through
 * the dispatcher. Rows are registered in the panel's name scope as "A" plus the window number, so
 * a new call for a window already shown replaces that window's row.
 */
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Threading;
using RendaDex.Media.Constant;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using System.Security;
using QueueMode;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
namespace RendaDex.Media.PlayerComponent.Component.Queuesynthesize
{
    [Description("queuesynthesize")]
    public class Queuesynthesize : BaseElementView
    {
        #region 变量
        /// <summary>
        /// Created only when isFlipOver is set, which is why Play, Pause and Stop check it for
        /// null.
        /// </summary>
        private DispatcherTimer timer;

        private DispatcherTimer twinkleTimer;

        private ElementStatus CurrentStatus;

        ElementData data;

        /// <summary>
        /// Parsed display settings; null until Prepare reaches ParseJson, which is why the event
        /// handler checks it.
        /// </summary>
        Zonghe_properties QueueObj;

        /// <summary>
        /// Holds the call rows. timer_Tick puts a new panel in place for each page, and later name
        /// lookups see only rows added to that panel.
        /// </summary>
        StackPanel spList;

        /// <summary>
        /// Called numbers in arrival order, with at most one entry per window number:
        /// ModifySpList_Call removes any earlier entry for that window before ListAdd appends.
        /// </summary>
        List<QueueList> queueList = new List<QueueList>();

        /// <summary>
        /// Killed in Stop if it is still running.
        /// </summary>
        System.Diagnostics.Process currentProcess;

        /// <summary>
        /// Page shown by timer_Tick; it wraps to 0 after the last page.
        /// </summary>
        int index;

        /// <summary>
        /// The latest blink worker; each call event overwrites it with a new thread.
        /// </summary>
        private Thread thread;
        private bool flag;
        /// <summary>
        /// The last entry created by ListAdd; it is reassigned on every call.
        /// </summary>
        QueueList list = new QueueList();
        #endregion
        public Queuesynthesize()
        {
        }

        /// <summary>
        /// When queueList holds more than MaxCallShowCount entries, this moves to the next page and
        /// rebuilds a new panel with that page's rows; otherwise nothing changes. If
        /// MaxCallShowCount is zero, the division throws and the empty catch below swallows it, so
        /// no paging happens.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Ceiling division: 7 entries at 3 per page give 7 / 3 = 2, plus 1 for the
                // remainder, so 3 pages.
                int count = queueList.Count / QueueObj.MaxCallShowCount;
                if (queueList.Count % QueueObj.MaxCallShowCount > 0)
                {
                    count++;
                }
                if (queueList.Count > QueueObj.MaxCallShowCount)//判断叫号队列是否大于设置的最大显示数
                {
                    spList = new StackPanel();
                    spList.Width = element.width;
                    spList.Height = element.height;
                    spList.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    spList.VerticalAlignment = VerticalAlignment.Center;
                    Children.Clear();
                    Children.Add(spList);
                    // The page counter moves before rows are built, so the first tick after
                    // Prepare shows page 1, not page 0.
                    index++;
                    if (index >= count)
                    {
                        index = 0;//当超出队列上限后返回第一个
                    }
                    for (int i = 0; i < QueueObj.MaxCallShowCount; i++)
                    {
                        string winNumber = "";
                        // 1-based position of the row within the page sequence; the loop stops
                        // once this passes Count, so the last page may be short. Example: Count 7,
                        // 3 per page, index 2 gives next 7 and then 8, so one row.
                        int next = index * QueueObj.MaxCallShowCount + i + 1;
                        if (next > queueList.Count)
                        {
                            break;
                        }
                        string str = "";
                        // With InsertStart the start is shifted by Count % MaxCallShowCount and
                        // wrapped with % Count. For 7 entries at 3 per page, page 0 reads entries
                        // 1, 2, 3, page 1 reads 4, 5, 6, and page 2 reads entry 0. Rows are
                        // inserted at the top, so each page appears in reverse.
                        if (QueueObj.InsertStart)
                        {
                            if (index == 0)
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[queueList.Count % QueueObj.MaxCallShowCount + i].Name, queueList[queueList.Count % QueueObj.MaxCallShowCount + i].QueueNumber, queueList[queueList.Count % QueueObj.MaxCallShowCount + i].WinNumber, queueList[queueList.Count % QueueObj.MaxCallShowCount + i].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                                winNumber = queueList[queueList.Count % QueueObj.MaxCallShowCount + i].WinNumber;
                            }
                            else
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[(queueList.Count % QueueObj.MaxCallShowCount + next - 1) % queueList.Count].Name, queueList[(queueList.Count % QueueObj.MaxCallShowCount + next - 1) % queueList.Count].QueueNumber, queueList[(queueList.Count % QueueObj.MaxCallShowCount + next - 1) % queueList.Count].WinNumber, queueList[(queueList.Count % QueueObj.MaxCallShowCount + next - 1) % queueList.Count].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                                winNumber = queueList[(queueList.Count % QueueObj.MaxCallShowCount + next - 1) % queueList.Count].WinNumber;
                            }
                        }
                        else
                        {
                            str = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(queueList[next - 1].Name, queueList[next - 1].QueueNumber, queueList[next - 1].WinNumber, queueList[next - 1].WinName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                            winNumber = queueList[next - 1].WinNumber;
                        }
                        // An empty rendering ends the whole tick and leaves the rows already
                        // added.
                        if (string.IsNullOrEmpty(str))
                        {
                            return;
                        }
                        TextBlock block = null;
                        block = GetTextBlockFromContent(str, true);
                        // Removes any row already named for this window on the new panel, so
                        // RegisterName does not clash when two listed entries share a window
                        // number.
                        TextBlock tx = spList.FindName("A" + winNumber) as TextBlock;
                        if (tx != null)
                        {
                            spList.Children.Remove(tx);
                            spList.UnregisterName("A" + winNumber);
                        }
                        block.Name = "A" + winNumber;
                        spList.RegisterName("A" + winNumber, block);
                        // Ticks raised by the DispatcherTimer pass the timer itself and take the
                        // else branch. A sender equal to boxed 1 skips the row whose position
                        // equals Count.
                        if (sender.Equals(1))
                        {
                            if (next != queueList.Count)
                            {
                                if (QueueObj.InsertStart)
                                {
                                    spList.Children.Insert(0, block);
                                    spList.UpdateLayout();
                                }
                                else
                                {
                                    spList.Children.Add(block);
                                    spList.UpdateLayout();
                                }
                            }
                        }
                        else
                        {
                            if (QueueObj.InsertStart)
                            {
                                spList.Children.Insert(0, block);
                                spList.UpdateLayout();
                            }
                            else
                            {
                                spList.Children.Add(block);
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

        /// <summary>
        /// The handler is removed and then added, so repeated Prepare calls leave one subscription.
        /// ZXThread is started before QueueObj is assigned, and the handler returns early while
        /// QueueObj is null. Any failure is logged and leaves the component only partly set up.
        /// </summary>
        public override void Prepare()
        {
            try
            {
                data = element.ElementData;

                CurrentStatus = new ElementStatus();
                CurrentStatus.ID = data["id"];
                CurrentStatus.Typename = data["type"];

                string propertyData = data["propertyData"];
                ZXThread.PickDataCallEventHandler -= zx_PickDataEventHandler;
                ZXThread.PickDataCallEventHandler += zx_PickDataEventHandler;
                ZXThread.Start(cfg.zxPort);
                QueueObj = new Zonghe_properties();
                QueueObj.ParseJson(propertyData);
                if (QueueObj.isFlipOver)
                {
                    // The 2-second interval is overwritten right after Start, so pages turn every
                    // PageInterval milliseconds.
                    timer = new DispatcherTimer();
                    timer.Tick += new EventHandler(timer_Tick);
                    int tickInterval = 2;
                    timer.Interval = new TimeSpan(0, 0, tickInterval);
                    timer.Start();
                    timer.Interval = TimeSpan.FromMilliseconds(QueueObj.PageInterval);
                }
                // Starting empty panel; call rows are added to it until the first page turn
                // replaces it.
                spList = new StackPanel();
                spList.Width = element.width;
                spList.Height = element.height;
                spList.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                spList.VerticalAlignment = VerticalAlignment.Center;
                Children.Clear();
                Children.Add(spList);
                base.Prepare();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// ZXThread may raise this off the UI thread, so all work is queued on the dispatcher. Only
        /// state-W calls are shown: the fields are XML-escaped because they are spliced into XAML
        /// text, ModifySpList_Call updates the panel, and a blink thread gets the call data and the
        /// new row.
        /// </summary>
        private void zx_PickDataEventHandler(QueueMode.ZXData callData)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Puts the panel back when the component has no child.
                if (Children.Count < 1)
                {
                    Children.Add(spList);
                }
                if (QueueObj == null)
                {
                    return;
                }
                if (callData.State == QueueMode.zx_State.W)
                {

                    // kindNum goes in the name slot and AliasName in the window-name slot. The
                    // returned row is null when the rendered text is empty.
                    TextBlock tx = ModifySpList_Call(QueueObj.Synthesize, SecurityElement.Escape(callData.kindNum.ToString()), SecurityElement.Escape(callData.TickNum.ToString()), SecurityElement.Escape(callData.WinNum.ToString()), SecurityElement.Escape(callData.AliasName.ToString()));
                    List<object> threadArgs = new List<object>();
                    threadArgs.Add(callData);
                    threadArgs.Add(tx);
                    // The worker gets the raw call object and the row; ThreadRun reads the
                    // displayed fields from the object's comma-separated ToString() text.
                    thread = new Thread(new ParameterizedThreadStart(ThreadRun));
                    thread.IsBackground = true;
                    thread.Start(threadArgs);
                }
            }));
        }

        /// <summary>
        /// Blinks one called row by queuing BlinkCount * 2 dispatcher updates, alternating the
        /// BlinkColor rendering (even steps) with the normal one (odd steps). Each update replaces
        /// the row from the step before. Steps are 1 + BlinkInterval / 1000 seconds apart:
        /// BlinkCount 3 and BlinkInterval 500 give 6 updates 1.5 seconds apart, ending on the
        /// normal rendering. The lock is on the argument list, which is new for every call, so
        /// separate blinks run side by side.
        /// </summary>
        private void ThreadRun(object obj)
        {
            lock (obj)
            {
                try
                {

                    var list = (List<object>)obj;
                    int blinkcont = QueueObj.BlinkCount;
                    string color = QueueObj.BlinkColor;
                    // Positions 0 to 3 are read as name, window number, ticket number and window
                    // name, and each is escaped again for XAML.
                    string[] fields = list[0].ToString().Split(',');
                    string ticketNumber = SecurityElement.Escape(fields[2]);
                    string winnumber = SecurityElement.Escape(fields[1]);
                    string winName = SecurityElement.Escape(fields[3]);
                    string name = SecurityElement.Escape(fields[0]);
                    TextBlock tx = (TextBlock)list[1];
                    List<TextBlock> txList = new List<TextBlock>();
                    double interval = QueueObj.BlinkInterval / 1000.0;
                    // foreach gives each iteration its own i, so each queued action sees its own
                    // step number.
                    foreach (int i in Enumerable.Range(0, blinkcont * 2))
                    {

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string str = "";
                            if (i % 2 == 0)
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitChangeColor(name, ticketNumber, winnumber, color, winName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);

                            }
                            else
                            {
                                str = QueueObj.Synthesize.ToRunForWPF_nowaitZonghe(name, ticketNumber, winnumber, winName, QueueObj.NamePlaceholderLength, QueueObj.TicketPlaceholderLength, QueueObj.WindowPlaceholderLength, QueueObj.WinNamePlaceholderLength);
                            }
                            TextBlock block = GetTextBlockFromContent(str, true);
                            if (QueueObj.InsertStart)
                            {
                                // Step 0 removes the row ModifySpList_Call added; later steps
                                // remove the row the previous step added, which txList keeps by
                                // step index.
                                if (i == 0)
                                {
                                    spList.Children.Remove(tx);
                                }
                                else
                                {
                                    spList.Children.Remove(txList[i - 1]);
                                }
                                // Frees the "A" + window name before the new rendering claims it.
                                TextBlock tx2 = spList.FindName("A" + winnumber) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + winnumber);
                                }
                                block.Name = "A" + winnumber;
                                spList.RegisterName("A" + winnumber, block);
                                // With InsertStart the blinking row is always put first, whatever
                                // position ModifySpList_Call gave it.
                                spList.Children.Insert(0, block);
                                txList.Add(block);
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    spList.Children.Remove(tx);
                                }
                                else
                                {
                                    spList.Children.Remove(txList[i - 1]);
                                }
                                TextBlock tx2 = spList.FindName("A" + winnumber) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + winnumber);
                                }
                                block.Name = "A" + winnumber;
                                spList.RegisterName("A" + winnumber, block);
                                // Without InsertStart the blinking row is always appended at the
                                // end.
                                spList.Children.Add(block);
                                txList.Add(block);
                            }
                            spList.UpdateLayout();
                        }));
                        Thread.Sleep(TimeSpan.FromSeconds(1 + interval));
                    }
                }

                catch (ThreadAbortException)
                {

                }
                catch (InvalidOperationException)
                {

                }
                catch (Exception err)
                {
                    LogManger.log.Error(err);
                }
                finally
                {
                    RendaDex.Media.Constant.system_clear.FlushMemory();
                }
            }
        }

        /// <summary>
        /// Wraps inline XAML content in a TextBlock element with the WPF presentation namespace and
        /// parses it with XamlReader, with DTDs prohibited. The content goes in unescaped, so
        /// callers escape the field values first. Any parse failure returns an empty TextBlock, so
        /// this never returns null.
        /// </summary>
        private TextBlock GetTextBlockFromContent(string content, bool isCall)
        {
            try
            {
                object loaded = null;
                if (isCall)
                {
                    int height = 0;
                    string xaml = "";
                    // A call row's height is the panel height divided by MaxCallShowCount, for
                    // example 600 / 4 = 150. It stays 0 when either value is 0.
                    if (spList.Height != 0 && QueueObj.MaxCallShowCount != 0)
                    {
                        height = (int)(spList.Height) / QueueObj.MaxCallShowCount;
                        // Integer division gives 0 when the panel is shorter than the row count,
                        // for example 3 / 4; then one row takes the full panel height.
                        if (height <= 0)
                        {
                            height = (int)spList.Height;
                        }
                    }
                    // Alignment comes from the first line of the Synthesize block: "left",
                    // "right", or centred for any other value.
                    string align = QueueObj.Synthesize.Lines[0].Align;
                    if (align == "left")
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'  Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Left\">{0}</TextBlock>", content, height);
                    }
                    else if (align == "right")
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\">{0}</TextBlock>", content, height);
                    }
                    else
                    {
                        xaml = string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">{0}</TextBlock>", content, height);
                    }
                    loaded = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(xaml)) { DtdProcessing = DtdProcessing.Prohibit });
                }
                else
                {
                    // Rows that are not calls get no fixed height and sit top-left.
                    loaded = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'  Background=\"Transparent\" VerticalAlignment=\"Top\" HorizontalAlignment=\"Left\">{0}</TextBlock>", content))) { DtdProcessing = DtdProcessing.Prohibit });
                }
                return (TextBlock)loaded;
            }
            catch (Exception ex)
            {
                return new TextBlock();
            }
        }

        /// <summary>
        /// 存入叫过的号码信息
        /// </summary>
        /// <param name="name">姓名</param>
        /// <param name="tickNum">票号</param>
        /// <param name="winNum">窗口</param>
        /// <param name="winName">窗口名称</param>
        public void ListAdd(string name, string tickNum, string winNum, string winName)
        {
            // Appends to the end, so queueList[0] is always the oldest call still listed, which
            // the eviction branches rely on.
            list = new QueueList();
            list.Name = name;
            list.WinNumber = winNum;
            list.QueueNumber = tickNum;
            list.WinName = winName;
            queueList.Add(list);
        }

        /// <summary>
        /// Depth-first walk that collects every visual descendant of type T, not obj itself; each
        /// parent is listed before its own descendants.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    childList.Add((T)child);
                }
                //这是一个递归使用到得地方，算法可以遍历道element的所有层级。
                childList.AddRange(GetChildObjects<T>(child));
            }

            return childList;
        }

        /// <summary>
        /// Applies one call to both spList and queueList and returns the new row, or null when the
        /// rendered text is empty. Any earlier entry for the same window is dropped from queueList
        /// and its named row removed, then the new row is named "A" + window number and placed. An
        /// empty panel just appends it. A panel below MaxCallShowCount, or a full one with
        /// flip-over, puts it first with InsertStart and last without.
        /// </summary>
        private TextBlock ModifySpList_Call(qBlock block, string name, string tickNum, string winNum, string winName)
        {
            NTrace.LogAppMessage("Player", "终端{0}=>Number={1},Window=>{2}", element.DataProvider.DeviceID, tickNum, winNum);
            int MaxCallShowCount = QueueObj.MaxCallShowCount;
            int tickLength = QueueObj.TicketPlaceholderLength;
            int WindowLength = QueueObj.WindowPlaceholderLength;
            int winNameLength = QueueObj.WinNamePlaceholderLength;
            int nameLength = QueueObj.NamePlaceholderLength;
            string synthesisText = block.ToRunForWPF_nowaitZonghe(name, tickNum, winNum, winName, nameLength, tickLength, WindowLength, winNameLength);
            TextBlock addTextBlock = GetTextBlockFromContent(synthesisText, true);
            // This list is only checked for being non-empty before a named row is looked up and
            // removed.
            var textBlocks = GetChildObjects<TextBlock>(spList);
            if (string.IsNullOrEmpty(synthesisText))
            {
                return null;
            }
            // Matching is by window number, not ticket, so a new call from a window replaces that
            // window's previous entry.
            int queueListIndex = queueList.FindIndex(x => x.WinNumber == winNum);
            if (spList.Children.Count == 0)
            {
                if (queueListIndex >= 0)
                {
                    queueList.RemoveAt(queueListIndex);
                    if (textBlocks.Count > 0)
                    {
                        TextBlock tx = spList.FindName("A" + winNum) as TextBlock;
                        if (tx != null)
                        {
                            spList.Children.Remove(tx);
                            spList.UnregisterName("A" + winNum);
                        }
                    }
                }
                addTextBlock.Name = "A" + winNum;
                spList.RegisterName("A" + winNum, addTextBlock);
                spList.Children.Add(addTextBlock);
                ListAdd(name, tickNum, winNum, winName);
            }
            else if (spList.Children.Count >= MaxCallShowCount)
            {
                // A full panel with flip-over keeps every call: nothing is evicted, because
                // timer_Tick pages through queueList.
                if (QueueObj.isFlipOver == true)
                {
                    if (QueueObj.InsertStart)
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx2 = spList.FindName("A" + winNum) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + winNum);
                                }
                            }
                        }


                        addTextBlock.Name = "A" + winNum;
                        spList.RegisterName("A" + winNum, addTextBlock);
                        spList.Children.Insert(0, addTextBlock);
                        ListAdd(name, tickNum, winNum, winName);
                    }
                    else
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx2 = spList.FindName("A" + winNum) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + winNum);
                                }
                            }
                        }


                        addTextBlock.Name = "A" + winNum;
                        spList.RegisterName("A" + winNum, addTextBlock);
                        spList.Children.Add(addTextBlock);
                        ListAdd(name, tickNum, winNum, winName);
                    }
                }
                else
                {
                    // Without flip-over, a window already listed goes first in both InsertStart
                    // modes. A new window evicts the oldest entry and goes first with InsertStart,
                    // or at MaxCallShowCount - 1 without it.
                    if (QueueObj.InsertStart)
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx = spList.FindName("A" + winNum) as TextBlock;
                                if (tx != null)
                                {
                                    spList.Children.Remove(tx);
                                    spList.UnregisterName("A" + winNum);
                                }
                            }

                            addTextBlock.Name = "A" + winNum;
                            spList.RegisterName("A" + winNum, addTextBlock);
                            spList.Children.Insert(0, addTextBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                        else
                        {
                            // queueList[0] is removed only when its row is found in the current
                            // panel.
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx2 = spList.FindName("A" + queueList[0].WinNumber) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + queueList[0].WinNumber);
                                    queueList.RemoveAt(0);

                                }
                            }
                            addTextBlock.Name = "A" + winNum;
                            spList.RegisterName("A" + winNum, addTextBlock);
                            spList.Children.Insert(0, addTextBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                    }
                    else
                    {
                        if (queueListIndex >= 0)
                        {
                            queueList.RemoveAt(queueListIndex);
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx = spList.FindName("A" + winNum) as TextBlock;
                                if (tx != null)
                                {
                                    spList.Children.Remove(tx);
                                    spList.UnregisterName("A" + winNum);
                                }

                            }
                            addTextBlock.Name = "A" + winNum;
                            spList.RegisterName("A" + winNum, addTextBlock);
                            spList.Children.Insert(0, addTextBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                        else
                        {
                            if (textBlocks.Count > 0)
                            {
                                TextBlock tx2 = spList.FindName("A" + queueList[0].WinNumber) as TextBlock;
                                if (tx2 != null)
                                {
                                    spList.Children.Remove(tx2);
                                    spList.UnregisterName("A" + queueList[0].WinNumber);
                                    queueList.RemoveAt(0);
                                }
                            }
                            addTextBlock.Name = "A" + winNum;
                            spList.RegisterName("A" + winNum, addTextBlock);
                            // After an eviction the panel holds MaxCallShowCount - 1 rows, so this
                            // index is the end; with 4 rows per page it is index 3.
                            spList.Children.Insert(QueueObj.MaxCallShowCount - 1, addTextBlock);
                            ListAdd(name, tickNum, winNum, winName);
                        }
                    }
                }
            }
            else
            {
                // Below capacity nothing is evicted; only an earlier row for the same window is
                // replaced.
                if (QueueObj.InsertStart)
                {
                    if (queueListIndex >= 0)
                    {
                        queueList.RemoveAt(queueListIndex);
                        if (textBlocks.Count > 0)
                        {
                            TextBlock tx = spList.FindName("A" + winNum) as TextBlock;
                            if (tx != null)
                            {
                                spList.Children.Remove(tx);
                                spList.UnregisterName("A" + winNum);
                            }
                        }
                    }
                    addTextBlock.Name = "A" + winNum;
                    spList.RegisterName("A" + winNum, addTextBlock);
                    spList.Children.Insert(0, addTextBlock);
                    ListAdd(name, tickNum, winNum, winName);
                }
                else
                {
                    if (queueListIndex >= 0)
                    {
                        queueList.RemoveAt(queueListIndex);
                        if (textBlocks.Count > 0)
                        {
                            TextBlock tx = spList.FindName("A" + winNum) as TextBlock;
                            if (tx != null)
                            {

                                spList.Children.Remove(tx);
                                spList.UnregisterName("A" + winNum);
                            }
                        }
                    }


                    addTextBlock.Name = "A" + winNum;
                    spList.RegisterName("A" + winNum, addTextBlock);
                    spList.Children.Add(addTextBlock);
                    ListAdd(name, tickNum, winNum, winName);
                }
            }
            spList.UpdateLayout();
            return addTextBlock;
        }

        /// <summary>
        /// Starts the listener on the configured port again, resumes paging if the timer exists,
        /// and shows the component.
        /// </summary>
        public override void Play()
        {
            ZXThread.Start(cfg.zxPort);
            if (timer != null)
            {
                timer.Start();
            }
            this.Visibility = Visibility.Visible;
            base.Play();
        }

        /// <summary>
        /// Stops paging and the call listener; rows already shown remain, and blink threads already
        /// running keep going.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            if (timer != null)
            {
                timer.Stop();
            }
            ZXThread.Stop();
        }

        /// <summary>
        /// Stops both sources and hides the component without clearing spList or queueList, so a
        /// later Play shows the same rows.
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            base.Stop();
            if (timer != null)
            {
                timer.Stop();
            }
            ZXThread.Stop();
            this.Visibility = Visibility.Hidden;
            if (currentProcess != null)
            {
                // The field is set to null only when the process was still running and has been
                // killed.
                if (!currentProcess.HasExited)
                {
                    currentProcess.Kill();
                    currentProcess = null;
                }
            }
        }

        /// <summary>
        /// Stops the component, then unsubscribes from ZXThread so later call events no longer
        /// reach it.
        /// </summary>
        public override void Release()
        {
            base.Release();
            Stop();
            ZXThread.PickDataCallEventHandler -= zx_PickDataEventHandler;
        }
    }
}
