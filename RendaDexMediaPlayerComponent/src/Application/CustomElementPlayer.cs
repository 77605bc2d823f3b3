/*
 * Plays a custom element in one of two modes. In queue mode, chosen when an item's parameter is
 * "queue" or "queuewait", Prepare subscribes to ZXThread's call and wait events and starts it on
 * the configured port. It also builds a StackPanel from the parsed queue material, which the
 * handlers fill with XAML text blocks on the dispatcher thread. Otherwise, when the element has no
 * parameter, Play runs the items' programs one at a time through PlayApplication and StartProcess,
 * and a DispatcherTimer advances index. CurrentStatus marks each item WAITING or PLAYING and is
 * returned through GetStatus.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using QueueMode;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.ComponentModel;
namespace RendaDex.Media.PlayerComponent.Application
{
    [Description("custom")]
    public class CustomElementPlayer : BaseElementView, IStatusable
    {
        DispatcherTimer timer;
        /// <summary>
        /// Last launched process. It is killed when the next one is adopted and on Stop, so only
        /// one is kept at a time.
        /// </summary>
        private Process currentProcess;
        int index;
        /// <summary>
        /// Rebuilt in Prepare with one WAITING entry per item.
        /// </summary>
        ElementStatus CurrentStatus;
        ElementData data;
        /// <summary>
        /// Panel holding the queue lines. It is only created in queue mode.
        /// </summary>
        StackPanel spList;
        /// <summary>
        /// Parsed queue settings. It stays null outside queue mode, and both event handlers return
        /// early in that case.
        /// </summary>
        Queue_properties QueueObj;
        string CurrentPlayItem;//记录当前播放的元素ID
        public CustomElementPlayer()
        {
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
        }

        public override void Prepare()
        {
            // Any exception in Prepare is logged and swallowed; base.Prepare is then skipped
            // because it sits inside the try.
            try
            {
                data = element.ElementData;
                string QueueMode = "";
                string MaterialPath = "";
                string MaterialBGPath = "";
                CurrentStatus = new ElementStatus();
                CurrentStatus.ID = data["id"];
                CurrentStatus.Typename = data["type"];
                bool modeFound = false;

                // The first item whose parameter is non-empty and not "queuebg" sets the mode and
                // material path. Every "queuebg" item sets the background path, so the last one
                // wins. For example, parameters "queuebg", "queue", "queuewait" give mode "queue"
                // and the first item's background.
                foreach (ItemData item in data.Items)
                {
                    CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                    {
                        ID = item["id"],
                        Src = item["src"],
                        Status = "WAITING"
                    });
                    if (!string.IsNullOrEmpty(item["parameter"]))
                    {
                        if (!modeFound && item["parameter"].ToLower() != "queuebg")
                        {
                            QueueMode = item["parameter"].ToLower();
                            MaterialPath = element.DataProvider.FilePrefix + item["src"];
                            modeFound = true;
                        }
                        else if (item["parameter"].ToLower() == "queuebg")
                        {
                            MaterialBGPath = element.DataProvider.FilePrefix + item["src"];
                        }
                    }
                }


                if (QueueMode.ToLower() == "queue" || QueueMode.ToLower() == "queuewait")//如果是排队模式，则显示排队内容
                {
                    // The handlers are removed before being added, so repeated Prepare calls never
                    // subscribe them twice. Removing an absent delegate does nothing.
                    ZXThread.PickDataCallEventHandler -= zx_PickDataEventHandler;
                    ZXThread.PickWaitDataEventHandler -= zx_PickWaitDataEventHandler;
                    ZXThread.PickDataCallEventHandler += new CBPickCallDataEventHandler(zx_PickDataEventHandler);
                    ZXThread.PickWaitDataEventHandler += new CBPickWaitDataEventHandler(zx_PickWaitDataEventHandler);
                    ZXThread.Start(cfg.zxPort);
                    // The panel replaces anything this element showed before.
                    this.Children.Clear();
                    QueueObj = new Queue_properties();
                    QueueObj.ParsePath(MaterialPath);//解析指定的数据源路径

                    spList = new StackPanel();
                    spList.Width = element.width;
                    spList.Height = element.height;
                    spList.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    spList.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    if (!string.IsNullOrEmpty(QueueObj.BackgroundColor))
                    {
                        // Unparsable colors fall back to black through GetColorByHtmlColorString.
                        spList.Background = new SolidColorBrush(GetColorByHtmlColorString(QueueObj.BackgroundColor));
                    }
                    // A background image overrides the color brush because it is assigned
                    // afterwards. OnLoad reads the file at EndInit, and Freeze makes the bitmap
                    // read-only and usable from any thread.
                    if (!string.IsNullOrEmpty(MaterialBGPath))
                    {
                        BitmapImage bgimage = new BitmapImage();
                        bgimage.BeginInit();
                        bgimage.CacheOption = BitmapCacheOption.OnLoad;
                        bgimage.UriSource = new Uri(MaterialBGPath);
                        bgimage.EndInit();
                        bgimage.Freeze();
                        spList.Background = new ImageBrush(bgimage);
                    }
                    if (QueueObj.IsCall && QueueObj.MaxCallShowCount == 1)
                    {
                        string content = QueueObj.Free.ToRunForWPF_nowait("", "", "");
                        if (!string.IsNullOrEmpty(content))
                        {
                            spList.Children.Add(GetTextBlockFromContent(content,true));//初始化时，先判断显示最前面的一个值，不需要等到数据接受
                        }

                    }
                    this.Children.Add(spList);
                }
                base.Prepare();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// Wait-list updates arrive here and are applied through BeginInvoke so the panel is only
        /// touched on the dispatcher thread. They apply only when the queue is not in call mode,
        /// and only state None redraws: the panel is cleared and rebuilt from WaittingItems with
        /// MaxCol columns.
        /// </summary>
        private void zx_PickWaitDataEventHandler(ZXData zxData)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.Children.Count < 1)
                {
                    this.Children.Add(spList);
                }
                if (QueueObj == null)
                {
                    return;
                }
                if (QueueObj.IsCall)
                {
                    return;
                }
                if (zxData.State == zx_State.None)
                {
                    spList.Children.Clear();
                    string content = QueueObj.Wait.ToRunForWPF_wait(zxData.MaxCol, zxData.WaittingItems);
                    if (!string.IsNullOrEmpty(content))
                    {
                        spList.Children.Add(GetTextBlockFromContent(content, false));
                    }
                }
            }));
        }

        /// <summary>
        /// Call updates, applied on the dispatcher thread and only in call mode. State W always
        /// renders the Call block. None, E and S render the Free, Pause and Work blocks, but only
        /// when IsQuery is 2.
        /// </summary>
        private void zx_PickDataEventHandler(ZXData zxData)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.Children.Count < 1)
                {
                    this.Children.Add(spList);
                }
                if (QueueObj == null)
                {
                    return;
                }
                if (!QueueObj.IsCall)
                {
                    return;
                }
                if (zxData.State == zx_State.W)
                {

                    ModifySpList_Call(QueueObj.Call, zxData.TickNum.ToString(), zxData.WinNum.ToString(),zxData.AliasName.ToString());
                }
                else if (zxData.State == zx_State.None)
                {
                    if (QueueObj.IsQuery == 2)
                    {

                        ModifySpList_Call(QueueObj.Free, zxData.TickNum.ToString(), zxData.WinNum.ToString(), zxData.AliasName.ToString());
                    }
                }
                else if (zxData.State == zx_State.E)
                {
                    if (QueueObj.IsQuery == 2)
                    {

                        ModifySpList_Call(QueueObj.Pause, zxData.TickNum.ToString(), zxData.WinNum.ToString(),zxData.AliasName.ToString());
                    }
                }
                 else if (zxData.State == zx_State.S)
                {
                    if (QueueObj.IsQuery == 2)
                    {

                        ModifySpList_Call(QueueObj.Work, zxData.TickNum.ToString(), zxData.WinNum.ToString(), zxData.AliasName.ToString());
                    }
                }
            }));
        }

        /// <summary>
        /// 队列叫号时动态修改内部界面，文字效果
        /// </summary>
        /// <param name="block"></param>
        /// <param name="tickNum"></param>
        void ModifySpList_Call(qBlock block, string tickNum, string winNum,string winName)
        {
            // Logs the device id, ticket number and window number of each call.
            NTrace.LogAppMessage("Player", "终端{0}=>Number={1},Window=>{2}", element.DataProvider.DeviceID, tickNum, winNum);
            int max = QueueObj.MaxCallShowCount;
            // Values are XML-escaped because the text is parsed as XAML; "A&B" becomes "A&amp;B".
            string str = block.ToRunForWPF_nowait(System.Security.SecurityElement.Escape(tickNum), System.Security.SecurityElement.Escape(winNum), System.Security.SecurityElement.Escape(winName));
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            // Keeps at most max lines. For example, with max 3 and 3 lines, InsertStart drops the
            // line at index 2 and inserts the new one at the top; otherwise it drops the oldest at
            // index 0 and appends.
            if (spList.Children.Count == 0)
            {
                spList.Children.Add(GetTextBlockFromContent(str, true));
            }
            else if (spList.Children.Count >= max)
            {
                if (QueueObj.InsertStart)
                {
                    spList.Children.RemoveAt(max - 1);
                    spList.Children.Insert(0, GetTextBlockFromContent(str, true));
                }
                else
                {
                    spList.Children.RemoveAt(0);
                    spList.Children.Add(GetTextBlockFromContent(str, true));
                }
            }
            else
            {
                if (QueueObj.InsertStart)
                {
                    spList.Children.Insert(0, GetTextBlockFromContent(str, true));
                }
                else
                {
                    spList.Children.Add(GetTextBlockFromContent(str, true));
                }
            }
            spList.UpdateLayout();
        }


       /// <summary>
       /// Wraps content inside a TextBlock XAML string, so the content may carry inline markup. A
       /// parse failure yields an empty TextBlock.
       /// </summary>
       private  TextBlock GetTextBlockFromContent(string content,bool isCall)
        {
            try
            {
                object xaml = null;
                if (isCall)
                {
                    int height_wait = 0;

                    // Each call line gets an equal share of the panel height: a height of 300 with
                    // 3 lines gives 100. If either value is 0, the height stays 0.
                    if (spList.Height != 0 && QueueObj.MaxCallShowCount != 0)
                    {
                        height_wait = (int)spList.Height / QueueObj.MaxCallShowCount;
                        // For example, a height of 2 with 3 lines divides to 0, so the full height
                        // is used instead.
                        if (height_wait <= 0)
                        {
                            height_wait = (int)spList.Height;
                        }
                    }

                    xaml = XamlReader.Load(new XmlTextReader(new StringReader(string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" Height=\"{1}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">{0}</TextBlock>", content, height_wait))));
                }
                else
                {
                    // Wait content sits top-left with no fixed height.
                    xaml = XamlReader.Load(new XmlTextReader(new StringReader(string.Format("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background=\"Transparent\" VerticalAlignment=\"Top\" HorizontalAlignment=\"Left\">{0}</TextBlock>", content))));
                }
               

                return (TextBlock)xaml;
            }
            catch (Exception)
            {
                return new TextBlock();
            }
        }


        private System.Windows.Media.Color GetColorByHtmlColorString(string htmlColorString)
        {
            try
            {
                // Accepts HTML forms such as "#FF0000" or color names. Failures return black.
                System.Drawing.Color drawingcolor = System.Drawing.ColorTranslator.FromHtml(htmlColorString);
                return System.Windows.Media.Color.FromArgb(drawingcolor.A, drawingcolor.R, drawingcolor.G, drawingcolor.B);
            }
            catch (Exception)
            {
                return Colors.Black;
            }
        }
        public override void Play()
        {
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }
            // The mode here comes from the first item only, while Prepare scans all items.
            string MODE = data.Items[0]["parameter"];
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == PlayState.PAUSED)
            {
                // Resuming queue mode restarts the listener that Pause stopped and shows the
                // element again.
                if (MODE.ToLower() == "queue" || MODE.ToLower() == "queuewait")
                {
                    ZXThread.Start(cfg.zxPort);
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    timer.Start();
                }
            }
            else
            {
                // On first play or after Stop, programs are launched only when the element has no
                // "parameter". Queue mode shows the panel built in Prepare.
                if (string.IsNullOrEmpty(data["parameter"]))
                {
                    PlayApplication();
                }
            }
        }

        /// <summary>
        /// Same rotation as in ApplicationPlayer: index wraps to 0, completion is asked on the
        /// wrap, and the next item is launched when there is more than one.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            index++;
            if (index >= data.Items.Count)
            {
                index = 0;
            }

            bool completed = false;

            if (index == 0)
            {
                completed = element.OnComplate();
            }

            if (!completed && data.Items.Count > 1)
            {
                PlayApplication();
            }
        }

        private void PlayApplication()
        {
            // The timer stays off while launching and is restarted after StartProcess returns.
            timer.IsEnabled = false;

            ItemData item = data.Items[index];
            // The previous item goes back to WAITING and the new one becomes PLAYING. Both checks
            // run per entry, so replaying the same id leaves it PLAYING.
            foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (itemStatus.ID == CurrentPlayItem)
                {
                    itemStatus.Status = "WAITING";
                }
                if (itemStatus.ID == item["id"])
                {
                    itemStatus.Status = "PLAYING";
                }
            }
            CurrentPlayItem = item["id"];
            bool canStart = true;
            ItemData itemData = data.Items[index];
            string parameter = itemData["parameter"];
            string src = itemData["src"];
            // Only parameters ending in ".exe" or ".bat" are launched (case-sensitive), and any
            // containing "adapter.exe" or "player.exe" are skipped. A skipped item completes the
            // element.
            if (!parameter.EndsWith(".exe") && !parameter.EndsWith(".bat"))
            {
                canStart = false;
            }
            if (parameter.ToLower().Contains("adapter.exe") || parameter.ToLower().Contains("player.exe"))
            {
                canStart = false;
            }
            if (canStart)
            {
                // For a zip source, the archive under the assembly folder's temp\resource is
                // extracted and the parameter is made relative to the temp folder. For example,
                // src "/pkg/a.zip" with "run.exe" runs "<temp>\run.exe".
                if (Path.GetExtension(src).ToLower() == ".zip")
                {
                    string zipPath = Path.Combine(Path.Combine(FileHelper.AssemblyFolder, "temp"), "resource") + src.Replace("/", "\\");
                    string tempFolder = FileHelper.GetTempFolder();
                    if (File.Exists(zipPath))
                    {
                        new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(zipPath, tempFolder, string.Empty);
                        parameter = Path.Combine(tempFolder, parameter);
                    }
                }
                if (!File.Exists(parameter))
                {
                    // Otherwise the parameter is taken as a path under the base directory:
                    // "/tools/x.exe" becomes base + "temp\resource\tools\x.exe".
                    parameter = AppDomain.CurrentDomain.BaseDirectory + "temp\\resource" + parameter.Replace('/', '\\');
                }
                int length = 5;
                if (!int.TryParse(itemData["len"], out length)) length = 5;
                StartProcess(parameter, "",  length); 
                // StartProcess sleeps in a loop on the calling thread, so this runs only after a
                // window appeared, five seconds passed, or the process exited.
                timer.Start();
                return;
            }
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                element.EmptyComplate();
            }));
        }

        /// <summary>
        /// Starts the program and polls once a second. When its main window appears, the window
        /// style is masked, the window is placed topmost at the element's rectangle, and the
        /// process is adopted. After five seconds without a window, the process is adopted anyway
        /// and the timer is started. Adopting kills the previous process. If the program exits
        /// first, currentProcess is left unchanged.
        /// </summary>
        private void StartProcess(string appUrl, string parameter,  int length)
        {
            try
            {
                Process process = Process.Start(appUrl, parameter);
                timer.Interval = TimeSpan.FromSeconds(length);
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                while (!process.HasExited)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (stopwatch.ElapsedMilliseconds > 5000L)
                    {
                        if (currentProcess != null && !currentProcess.HasExited)
                        {
                            currentProcess.Kill();
                        }
                        currentProcess = process;
                        timer.Start();
                        return ;
                    }
                    if (process.MainWindowHandle != IntPtr.Zero && process.MainWindowHandle.ToInt32() != 0)
                    {
                        IntPtr mainWindowHandle = process.MainWindowHandle;
                        long style = Win32.API.User32.GetWindowLong(mainWindowHandle, -16);
                        long newStyle = style & 4286578687L & 4294705151L & 4290772991L;
                        Win32.API.User32.SetWindowLong(mainWindowHandle, -16, newStyle);
                        Win32.API.User32.SetWindowPos(mainWindowHandle, Win32.API.WindowPosition.HWND_TOPMOST, element.x, element.y, element.width, element.height, 64u);
                        if (currentProcess != null && !currentProcess.HasExited)
                        {
                            currentProcess.Kill();
                        }
                        currentProcess = process;
                        timer.Interval = TimeSpan.FromSeconds(length);
                        break;
                    }
                   
                }
                return ;
            }
            catch (Exception ex)
            {
                // Launch failures are only logged; PlayApplication still starts the timer
                // afterwards.
                NTrace.LogAppError("Player", ex);
                return ;
            }
        }

        public override void Pause()
        {
            base.Pause();

            timer.Stop();
            // Also stops queue events until Play resumes them.
            ZXThread.Stop();
        }

        public override void Stop()
        {
            // Stop resets the item statuses, calls base.Pause rather than base.Stop, hides the
            // element and kills the running program.
            ResetPlayStatus(ref CurrentStatus);
            base.Pause();
            timer.Stop();
            ZXThread.Stop();
            this.Visibility = Visibility.Hidden;
            if (currentProcess != null && !currentProcess.HasExited)
            {
                currentProcess.Kill();
                currentProcess = null;
            }
        }

        public override void Release()
        {
            // Handlers are removed first so ZXThread events stop reaching this instance before it
            // is released.
            ZXThread.PickDataCallEventHandler -= zx_PickDataEventHandler;
            ZXThread.PickWaitDataEventHandler -= zx_PickWaitDataEventHandler;
            base.Release();

            Stop();
        }

        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }


}
