/*
 * Plays a sequence of data tables, one item of the element's data at a time, driven by a 5-second
 * DispatcherTimer. Prepare builds the per-item status list and the timer, and Play starts or
 * resumes playback. Each tick fetches the current item's data, and ShowTable hosts it in a
 * TableElement whose TableOverEvent calls NextTable to advance tableIndex and re-arm the timer.
 * The timer is switched off while a table is on screen, so ticks and TableOverEvent alternate
 * rather than overlap. Wrapping past the last item asks the element, through OnComplate, whether
 * the cycle is finished.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.DataTable.Elements;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.DataTable
{
    [Description("table")]
    public class TablePlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// Number of failed ShowTable attempts on one item after which the player stops retrying it
        /// and moves on to the next item.
        /// </summary>
        private const int ALLOW_ERROR_COUNT = 5;
        TableElement table;
        IDataProvider dataProvider;
        ElementStatus CurrentStatus;
        private ElementData data;
        /// <summary>
        /// Index of the item the next tick loads; NextTable wraps it so it stays within 0 to
        /// Items.Count - 1.
        /// </summary>
        private int tableIndex = 0;
        private int errorCount = 0;
        private DispatcherTimer timer;
        /// <summary>
        /// Id of the item currently marked PLAYING, kept so the next ShowTable can set that item
        /// back to WAITING.
        /// </summary>
        private string CurrentPlayItem;
        public override void Prepare()
        {
            data = this.element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            dataProvider = this.element.DataProvider;
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = System.TimeSpan.FromSeconds(5);
            // Every item starts as WAITING; ShowTable later marks one item at a time as PLAYING.
            foreach (ItemData item in data.Items)
            {
                dataProvider.GetData("table", item["dataSource"]);
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                {
                    ID = item["id"],
                    Src = item["name"],
                    Status = "WAITING"
                });
            }
            CurrentState = PlayState.PREPARED;
        }

        public override void Play()
        {
            // With no items, completion is reported later through the dispatcher and playback does
            // nothing else.
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.element.EmptyComplate();
                }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // From PAUSED only the hosted table resumes, because Pause left the timer as it was.
            // From any other non-NONE state the timer restarts, and its first tick loads the item
            // at tableIndex, which Stop does not reset.
            if (CurrentState != PlayState.NONE)
            {
                if (CurrentState == PlayState.PAUSED)
                {
                    if (table != null)
                    {
                        table.IsPause = false;
                    }
                }
                else
                {
                    timer.Start();
                }
                CurrentState = PlayState.PLAYING;
                this.Visibility = Visibility.Visible;
                return;
            }
            // A NONE state means Prepare has not run yet, so this retries every 100 ms and blocks
            // the calling thread until the state changes.
            Thread.Sleep(100);
            Play();
        }
        /// <summary>
        /// 切换下一个数据
        /// </summary>
        private void NextTable()
        {
            // Example: with 3 items and tableIndex 2, item 2 is logged, tableIndex becomes 3 and
            // wraps to 0, and that wrap triggers OnComplate.
            int index = tableIndex % data.Items.Count;
            string url = data.Items[index]["src"];
            PlayerLog.Statistic_WriteLog(cfg.LogSize, "table", this.element.DataProvider.ProgramID, url, 0);
            tableIndex++;
            if (tableIndex >= data.Items.Count)
            {
                tableIndex = 0;
            }
            bool completed = false;
            if (tableIndex == 0)
            {
                completed = element.OnComplate();
            }
            // If OnComplate reports completion, the timer stays off; otherwise the next tick, 5
            // seconds later, loads the item now at tableIndex.
            if (!completed)
            {
                timer.IsEnabled = true;
            }
        }
        void timer_Tick(object sender, EventArgs e)
        {
            // The timer is disabled first so no further tick fires while this item is fetched and
            // shown; NextTable or the retry path in ShowTable re-enables it.
            timer.IsEnabled = false;
            string dataSource = data.Items[tableIndex]["dataSource"];
            object resp = dataProvider.GetData("table", dataSource);
            if (resp != null)
            {
                ShowTable(resp);
            }
            else
            {
                // Missing data skips straight to the next item and does not add to errorCount.
                NextTable();
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="tableData"></param>
        private void ShowTable(object tableData)
        {
            bool failed = false;
            try
            {
                ItemData item = data.Items[tableIndex];
                // Moves the PLAYING mark from the previously shown item to this one.
                foreach (ElementItemStatus status in CurrentStatus.ProgramChildNodeAttrs)
                {
                    if (status.ID == CurrentPlayItem)
                    {
                        status.Status = "WAITING";
                    }
                    if (status.ID == item["id"])
                    {
                        status.Status = "PLAYING";
                    }
                }
                CurrentPlayItem = item["id"];
                // A failed parse of rows or len, or a failed cast of the data, lands in the catch
                // block and counts as a failure.
                int rows = int.Parse(data["rows"]);
                string dataSource = item["dataSource"];
                if (tableData != null)
                {

                    SWDataTableModel model = (SWDataTableModel)tableData;
                    int time = int.Parse(item["len"]);
                    table = new TableElement(model, rows, time, new Size(this.Width, this.Height));
                    // When the hosted table reports that it has finished, playback advances to the
                    // next item.
                    table.TableOverEvent += NextTable;
                    this.Children.Clear();
                    this.Children.Add(table);
                }
                else
                {
                    failed = true;
                }

            }
            catch
            {
                failed = true;
            }
            // After a failure the same item is retried on the next tick; once failures reach
            // ALLOW_ERROR_COUNT, the counter is cleared and playback moves on.
            if (failed)
            {
                errorCount++;
                //连续5次无数据，播放下一个
                if (errorCount >= ALLOW_ERROR_COUNT)
                {
                    errorCount = 0;
                    NextTable();
                }
                else
                {
                    timer.IsEnabled = true;
                }
            }

        }
        public override void Pause()
        {
            // Only a playing table can be paused. The hosted table is paused, and the timer is
            // left as it was.
            if (CurrentState == PlayState.PLAYING)
            {
                if (table != null)
                {
                    this.table.IsPause = true;
                }
                CurrentState = PlayState.PAUSED;
            }
        }

        public override void Stop()
        {
            // The status is reset in every state, but the visual teardown only runs when the
            // player is playing or paused.
            BaseElementView.ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (table != null)
                {
                    this.table.finish();
                }
                timer.Stop();
                CurrentState = PlayState.STOPED;
                this.Visibility = Visibility.Hidden;
                table = null;
            }
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
