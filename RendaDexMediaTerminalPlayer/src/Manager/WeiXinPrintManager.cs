/*
 * Runs a single print queue of local image paths on a background worker thread that starts when
 * Instance is first read. AddWeixinTask appends a path. With a coin machine, the head task first
 * waits up to 30 seconds for a coin through CoinMachineManager; otherwise it is printed directly.
 * The worker blocks on eventWaitTask while the list is empty and on eventWaitPrint while a print
 * runs. Progress goes out as integer status codes through the printDate pool, and the player code
 * through codeDate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Constant;
using RendaDex.Media.Print;
using RendaDex.Media.CoinMachine;
using System.Windows;
using System.IO;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public class WeiXinPrintManager
    {

        private static readonly object lockListenerkList = new object();
        private static readonly object lockTaskList = new object();
        private static WeiXinPrintManager instance;

        /// <summary>
        /// Status pool fed by ResponcePrintListener; the codes sent are 0 to 5, 7 and 8.
        /// </summary>
        private DataPool<int> printDate;
        private DataPool<string> codeDate;

        /// <summary>
        /// Pending image paths; the worker handles only the head entry and removes it after a
        /// successful print or a coin timeout.
        /// </summary>
        private IList<string> PrintTaskList;

        private IPrintService printService;

        private IPrintCommand print;

        /// <summary>
        /// eventWaitTask wakes the worker out of its empty-list wait; eventWaitPrint is set by the
        /// print end or failure handler.
        /// </summary>
        private static AutoResetEvent eventWaitTask = new AutoResetEvent(false);
        private static AutoResetEvent eventWaitPrint = new AutoResetEvent(false);

        private Thread printThread;
        
        /// <summary>
        /// While true the worker idles in 5-second sleeps; AddWeixinTask clears it.
        /// </summary>
        private bool IsPrintFailed;

        private bool CurrentPrintResult;

        private CoinMachineManager cmm;
        /// <summary>
        /// Coin wait in ms; the loop counts it down by 500 per pass, so 30000 allows 60 passes.
        /// </summary>
        private const int OUTTIME = 30000;

        /// <summary>
        /// 再次投币的时候是否重新等待
        /// </summary>
        private bool IsDoWaiting;

        /// <summary>
        /// Lazily created; the first read also starts the print worker thread.
        /// </summary>
        public static WeiXinPrintManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WeiXinPrintManager();
                }
                return instance;
            }
        }
        public Adapter Adapter { get; set; }

        public IPrintService PrintService
        {
            set { this.printService = value; }
        }
        private WeiXinPrintManager()
        {
            PrintTaskList = new List<string>();
            this.codeDate = new DataPool<string>();
            this.printDate = new DataPool<int>();
            this.cmm = new CoinMachineManager(1);
            this.printThread = new Thread(this.RunExecTask);
            this.printThread.IsBackground = true;
            this.printThread.Start();

        }

        public void AddWeixinTaskLoding()
        {
            this.ResponcePrintListener(3);
        }

        /// <summary>
        /// Clears IsPrintFailed and queues the path. In coin mode, only a task that arrives to an
        /// empty queue opens the coin wait; later ones report 7. Without a coin machine it reports
        /// 2 and wakes the worker. Example: A then B in coin mode report 4 then 7; after A prints,
        /// B's wait opens with 4.
        /// </summary>
        public bool AddWeixinTask(string task)
        {
            lock (lockTaskList)
            {
                IsPrintFailed = false;
                PrintTaskList.Add(task);
                if (CoinMachineHelper.IsUseCoinMachine)
                {
                    if (PrintTaskList.Count == 1)
                    {
                        SetInputCoinTask();
                    }
                    else {
                        ResponcePrintListener(7);
                    }
                }
                else {
                    this.ResponcePrintListener(2);
                    eventWaitTask.Set();
                }
                
                return true;
            }

         
        }
        private int time = OUTTIME;//投币等待启动
        /// <summary>
        /// 设置投币任务
        /// </summary>
        private void SetInputCoinTask()
        {
            // Opens the coin port. On success it reports 4, wakes the worker and sets IsDoWaiting
            // so the worker enters its coin wait. On failure it reports 8 and drops every queued
            // task.
            if (cmm.StartOpen())
            {
                this.ResponcePrintListener(4);
                eventWaitTask.Set();
                IsDoWaiting = true;
            }
            else
            {
                this.ResponcePrintListener(8);
                PrintTaskList.Clear();
            }
        }

        private void RunExecTask()
        {
            while (true)
            {
                int count = 0;
                lock (lockTaskList)
                {
                    count = PrintTaskList.Count;
                }
                // Blocks until eventWaitTask is set, which AddWeixinTask, SetInputCoinTask and the
                // print path below do.
                if (count == 0) { eventWaitTask.WaitOne(); }
                else
                {
                    string path = PrintTaskList[0];
                    path = path.Replace("/", "\\");
                    #region 打印本地图片文件
                    if (File.Exists(path))
                    {
                        time = OUTTIME;
                        // Polls every 500 ms for the coin flag. Trace: time starts at 30000 and
                        // reaches 0 after the 60th sleep. The next pass, with no coin, drops the
                        // head task, reports 5, closes the coin port and opens the coin wait for
                        // the next task if any.
                        while (CoinMachineHelper.IsUseCoinMachine&&IsDoWaiting)
                        {
                            if (cmm.InputCoinFinishedSingnal)
                            {
                                IsDoWaiting = false;
                                break;
                            }
                            else if (time <= 0)
                            {
                                lock (lockTaskList)
                                {
                                    PrintTaskList.RemoveAt(0);
                                    IsDoWaiting = false;
                                    ResponcePrintListener(5);
                                    time = OUTTIME;
                                    InputCoinFinished();
                                    if (PrintTaskList.Count > 0)
                                    {
                                        SetInputCoinTask();
                                    }
                                }
                                break;
                            }
                            Thread.Sleep(500);
                            time -= 500;
                        }
                        // After a timeout the flag was cleared by InputCoinFinished, so nothing is
                        // printed; without a coin machine this branch always runs.
                        if (cmm.InputCoinFinishedSingnal || !CoinMachineHelper.IsUseCoinMachine)
                        {
                            if (CoinMachineHelper.IsUseCoinMachine)
                            {
                                // Closes the coin port and reports 2 before printing; the Set
                                // leaves eventWaitTask signalled, so a later empty-list wait
                                // returns at once.
                                InputCoinFinished();
                                ResponcePrintListener(2);
                                eventWaitTask.Set(); 
                            }
                            // The print command is built once, on first use after PrintService has
                            // been set, and its end and failure events are wired to the handlers
                            // that release eventWaitPrint.
                            if (null == print && null != printService)
                            {
                                print = PrintCommandFactory.CreateCommand(1, printService);
                                print.PrintEndedEvent += this.Print_PrintEndedEvent;
                                print.PrintFaildEvent += this.Print_PrintFaildEvent;
                            }
                            print.PrintImgFile(path);
                            eventWaitPrint.WaitOne();
                            if (CurrentPrintResult)
                            {
                                lock (lockTaskList)
                                {
                                    PrintTaskList.RemoveAt(0);
                                    ResponcePrintListener(0);
                                    if (PrintTaskList.Count > 0 && CoinMachineHelper.IsUseCoinMachine)
                                    {
                                        SetInputCoinTask();
                                    }
                                }
                            }
                            else
                            {
                                // On failure the path stays at the head of the list and the worker
                                // waits in the loop below.
                                ResponcePrintListener(1);
                                IsPrintFailed = true;
                            }
                        }
                        
                    }
                    else
                    {
                        // The photo may still be downloading: look for it again shortly.
                        Thread.Sleep(500);
                    }
                    #endregion

                }
                while (true)
                {
                    if (IsPrintFailed)
                    {
                        Thread.Sleep(5000);
                    }
                    else break;
                }
            }
        }

        private void InputCoinFinished()
        {
            cmm.SetInputCoinFinished();
        }

        private void Print_PrintFaildEvent()
        {
            CurrentPrintResult = false;
            eventWaitPrint.Set();
        }

        private void Print_PrintEndedEvent()
        {
            CurrentPrintResult = true;
            eventWaitPrint.Set();
        }

        /// <summary>
        /// Returns the first top queued paths, or fewer if the queue is shorter: with 2 tasks and
        /// top 5 it returns 2, and top 0 or less gives an empty list.
        /// </summary>
        public List<string> GetTasks(int top)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < top; i++)
            {
                if (this.PrintTaskList.Count > i)
                {
                    list.Add(this.PrintTaskList[i]);
                }
            }
            return list;
        }

        public bool RequestPrintListener(IonFinishListener<int> listener)
        {
            bool result = false;
            lock (lockListenerkList)
            {
               this.printDate.Addlistener(listener);
               result = true;
            }
            return result;
        }

        public bool RemovePrintListener(IonFinishListener<int> listener)
        {
            this.printDate.Removelistener(listener);
            return true;
        }
        public void ResponcePrintListener(int data)
        {
           this.printDate.Update(data);
           this.printDate.Finish();
        }
        public bool RequestCodeListener(IonFinishListener<string> listener)
        {
            bool result = false;
            lock (lockListenerkList)
            {
                this.codeDate.Addlistener(listener);
                result = true;
            }
            return result;
        }

        public bool RemoveCodeListener(IonFinishListener<string> listener)
        {
            this.codeDate.Removelistener(listener);
            return true;
        }

        /// <summary>
        /// Reads the player code from Adapter on each call, so Adapter must be set first.
        /// </summary>
        public void ResponceCodeListener()
        {
            string code = this.Adapter.PlayerCode;
            this.codeDate.Update(code);
            this.codeDate.Finish();
        }
    }
}
