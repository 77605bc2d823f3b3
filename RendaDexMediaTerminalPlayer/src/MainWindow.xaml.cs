/*
 * Hosts the program player in a borderless window placed and sized from the LED screen
 * configuration, and acts as the observer that a local server calls to load, play, pause, stop and
 * query programs. Calls from the server arrive off the UI thread, so most members marshal onto the
 * window's Dispatcher before touching the player. The last program text is kept in currentXml so
 * that duplicate pushes are ignored and a resize can reload it at the new size. A static
 * MessageForm covers the screen when no program is set, and mouse, touch and global hook events
 * reset the idle timer. The window can also find, compare and cancel print jobs, and it answers a
 * named-semaphore handshake from a background thread.
 */
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Localization;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Web;
using RendaDex.Media.Win32;
using RendaDex.Media.Win32.API;
using RendaDex.Media.Win32.HookManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using RendaDex.Media.Terminal.Player.Manager;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;
using RendaDex.Media.Print;

namespace RendaDex.Media.Terminal.Player
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ILocalServerObserver, IPrintService
    {
        #region Private Fields

        /// <summary>
        /// 节目播放器
        /// </summary>
        private ProgramPlayer programPlayer;

        /// <summary>
        /// 当前节目xml
        /// </summary>
        private string currentXml = null;

        /// <summary>
        /// 本地服务器
        /// </summary>
        private LocalServer localServer;

        /// <summary>
        /// 适配接口对象组件
        /// </summary>
        private Adapter adapter;

        //P5或P7固定屏的LED显示器参数
        private PlayerConfig pcCfg;

        /// <summary>
        /// One-shot delay timer; every tick handler stops it first, so each Start leads to at most
        /// one reload of size and program.
        /// </summary>
        private DispatcherTimer sizeTimer = new DispatcherTimer();

        /// <summary>
        /// Background thread running AliveRoutine; it is aborted in Window_Closing and does not
        /// keep the process alive on exit.
        /// </summary>
        private Thread aliveThread;

        /// <summary>
        /// Named system-wide semaphores, so any process that opens the same names can take part in
        /// the handshake in AliveRoutine.
        /// </summary>
        private Semaphore guardSignal;
        private Semaphore guardAnswer;

        /// <summary>
        /// Shared "no program" notice with an 18-point font; one instance serves the whole window
        /// and is shown or hidden only through SetNoProgram.
        /// </summary>
        private static MessageForm noProgramForm = new MessageForm(18);

        #endregion

        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            // The timer is set up here but started only in Window_Loaded, so the first deferred
            // resize runs about one second after loading.
            InitializeComponent();
            sizeTimer.Tick += sizeTimer_Tick;
            sizeTimer.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Everything runs in one try, so an exception at any step skips every later step (for
            // example the local server never starts) and is only logged.
            try
            {
                var fontFile = Path.Combine(FileHelper.AssemblyFolder, "digifaw.ttf");
                if (File.Exists(fontFile))
                {
                    system_font.tryInstallFont(fontFile, "DigifaceWide"); 
                }

                #region 当前LED屏的宽高限制
                //P5或P7固定屏的LED显示器参数
                pcCfg = PlayerConfig.Init();
                // TryUpdateCfg may replace the values from Init through the ref parameter, so the
                // rectangle R is read only after both calls.
                ScreenHelper.TryUpdateCfg(ref pcCfg);
                //设置窗口的位置
                this.Left = pcCfg.R.X;
                this.Top = pcCfg.R.Y;
                ResizeMode = ResizeMode.NoResize;
                WindowStyle = WindowStyle.None;
                //设置窗体大小
                this.Width = pcCfg.R.Width;
                this.Height = pcCfg.R.Height;
                // The dock panel is pinned to the window size so the player added to it fills
                // exactly the configured rectangle.
                dockPanel.Width = this.Width;
                dockPanel.Height = this.Height;
                NTrace.LogAppMessage(App.AppName, $"windows=>({Left},{Top},{this.Width},{this.Height})");
                // Moves the mouse pointer to (-20,-20), up and left of the primary screen origin,
                // away from the played content.
                User32.SetCursorPos(-20, -20);
                #endregion

                sizeTimer.Start();
                #region 启动存活监测线程
                aliveThread = new Thread(AliveRoutine);
                aliveThread.IsBackground = true;
                aliveThread.Start();
                #endregion
                
                #region 接口对象

                // The adapter is created before the player's data provider and the local server
                // because both are handed this same instance.
                adapter = new Adapter(6103);
                #endregion
                #region 节目播放器

                programPlayer = new ProgramPlayer();
                programPlayer.DataProvider = new PlayerDataProvider(adapter);
                dockPanel.Children.Add(programPlayer);
                AdvertisementDateManager.Adapter = adapter;
                WeiXinPrintManager.Instance.Adapter = adapter;
                WeiXinPrintManager.Instance.PrintService = this;

                #endregion
                #region 本地服务器
                // The observer and adapter are assigned before Start, so requests that arrive once
                // the server runs already find this window and the adapter.
                localServer = new LocalServer(6104);
                localServer.LocalServerObserver = this;
                localServer.Adapter = adapter;
                localServer.Start();
                #endregion

                // The global touch hook resets the idle timer the same way as the window's own
                // mouse and touch handlers.
                RendaDex.Media.Win32.HookManager.HookManager.Touch += new RendaDex.Media.Win32.HookManager.HookManager.TouchHandler(HookManager_Touch);

                system_web.tryRegIE11();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// Must run on the UI thread. With show set, the form covers ScreenHelper's display
        /// rectangle, its text is replaced by the localized "NoProgram" message and it is brought
        /// topmost. Hiding returns early when the form is already hidden.
        /// </summary>
        private void SetNoProgram(bool show)
        {
            NTrace.LogAppMessage(App.AppName, $"ms.Visible=>{noProgramForm.Visible} isShow={show}");
            try
            {
                
                if (show)
                {
                    noProgramForm.Location = ScreenHelper.ScreenDisplayRectangle.Location;
                    noProgramForm.Size = ScreenHelper.ScreenDisplayRectangle.Size;
                    noProgramForm.Clear();
                    noProgramForm.AddMessage(LocalizationManager.Get("NoProgram"));
                    noProgramForm.TopMost = true;
                    noProgramForm.BringToFront();
                    noProgramForm.Show();
                    if (!noProgramForm.Visible)
                    {
                        noProgramForm.Visible = true;
                    }
                }
                else
                {
                    if (!noProgramForm.Visible)
                    {
                        return;
                    }

                    noProgramForm.Visible = false;
                }


            }
            catch (Exception exception)
            {
                NTrace.LogAppError(App.AppName, exception);
            }
            
        }
        /// <summary>
        /// Restarting the timer debounces resizes. Ten size changes within one second lead to a
        /// single tick one second after the last of them.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                NTrace.LogAppMessage(App.AppName, $"MainWindow_SizeChanged");
                sizeTimer.Stop();
                sizeTimer.Interval = TimeSpan.FromSeconds(1);
                sizeTimer.Start();
            }
            catch (System.Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }
        /// <summary>
        /// Re-reads the screen configuration and moves and resizes the window. If a program is
        /// loaded, it reloads that program at the new size. It returns early before Window_Loaded
        /// has created the player.
        /// </summary>
        private void sizeTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                sizeTimer.Stop();
                if (programPlayer == null)
                {
                    return;
                }

                //P5或P7固定屏的LED显示器参数
                pcCfg = PlayerConfig.Init();
                ScreenHelper.TryUpdateCfg(ref pcCfg);
                //设置窗口的位置
                Left = pcCfg.R.X;
                Top = pcCfg.R.Y;
                //设置窗体大小
                Width = pcCfg.R.Width;
                Height = pcCfg.R.Height;
                dockPanel.Width = this.Width;
                dockPanel.Height = this.Height;
                
                NTrace.LogAppMessage(App.AppName, $"windows2=>({Left},{Top},{this.Width},{this.Height})");

                if (!string.IsNullOrEmpty(currentXml))
                {
                    // Calls the size-change path because SetProgram would skip an XML string equal
                    // to currentXml and leave the old layout in place.
                    SetProgram_fromsizeChanged(currentXml);
                }
            }
            catch (System.Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }




        }
        /// <summary>
        /// 触屏事件
        /// </summary>
        /// <param name="sender"></param>
        void HookManager_Touch(object sender)
        {
            try {
                // Any touch anywhere, seen by the global hook, restarts the idle countdown.
                ReturnTimeListener.ResetReturnTime();
            } catch (Exception ex) {
                NTrace.LogAppError(App.AppName, ex);
            }
        }

        /// <summary>
        /// 窗口卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Each shutdown step has its own try, so a failure in one step does not skip the rest.
            // The order is: reset the player, stop the server, abort the alive thread, then unhook
            // the touch handler.
            try {
                Reset();
            } catch (Exception) {
            }
            try {
                if (localServer != null) {
                    localServer.Stop();
                }
            } catch (Exception) {
                
            }
            try {
                if (aliveThread != null) {
                    aliveThread.Abort();
                    aliveThread = null;
                }
            } catch (Exception) {
            }
            try {
                RendaDex.Media.Win32.HookManager.HookManager.Touch -= HookManager_Touch;
            } catch (Exception) {
                
            }
        }
        #endregion

        #region 播放器代理接口实现

        /// <summary>
        /// 播放
        /// </summary>
        public void Play()
        {
            // Dispatcher.Invoke is synchronous, so the server thread that calls this waits until
            // the player has started and the new state has been reported.
            this.Dispatcher.Invoke(new Action(() =>
            {
                User32.SetCursorPos(-20, -20);
                programPlayer.Play();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.Stop();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.Pause();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// Reset already runs on the UI thread when it calls Stop. Stop's own Dispatcher.Invoke
        /// therefore runs inline, and the player is stopped and its state reported before it is
        /// reset. The program text is forgotten with it, so the same program pushed again is loaded.
        /// </summary>
        public void Reset()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Stop();
                programPlayer.Reset();
                currentXml = null;
            }));
        }

        /// <summary>
        /// 继续
        /// </summary>
        public void Start()
        {
            // Same as Play, except that the mouse pointer is not moved.
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.Play();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// 播放器关闭
        /// </summary>
        public void PlayerClose()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.Stop();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// Reports the player's current state to the adapter as the attribute "PlayerProgramInfo".
        /// It has no dispatcher call of its own, so callers on other threads wrap it in one, as the
        /// members above do.
        /// </summary>
        public void UpdateProgramState()
        {
            if (programPlayer == null)
            {
                return;
            }
            //更新节目状态
            PlayerAttributeModel attribute = new PlayerAttributeModel();
            attribute.Name = "PlayerProgramInfo";
            attribute.Value = programPlayer.GetCurrentState().ToString();
            adapter.RequestUpdateAttribute(new List<PlayerAttributeModel> { attribute });
        }

        /// <summary>
        /// Topmost is set and cleared again, so the window is raised above other windows even when
        /// Windows refuses to activate it, and stays an ordinary window afterwards.
        /// </summary>
        public void BringPlayerToFront()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Topmost = true;
                this.Activate();
                this.Topmost = false;
            }));
        }

        /// <summary>
        /// 获取或设置窗口可见性
        /// </summary>
        public bool PlayerVisible
        {
            get { return this.IsVisible; }
            set
            {
                SetPlayerVisible(value);
            }
        }

        public void DoAction(ActionData data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.DoAction(data);
            }));
        }

        /// <summary>
        /// Hidden, not Collapsed, is used; the setter takes the value as the delegate argument
        /// instead of capturing it.
        /// </summary>
        private void SetPlayerVisible(bool value)
        {
            this.Dispatcher.Invoke(new Action<bool>((visible) =>
            {
                this.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            }), value);
        }

        /// <summary>
        /// 设置节目
        /// </summary>
        /// <param name="programXml"></param>
        public void SetProgram(Object data)
        {
            // Runs on the UI thread and blocks the caller until loading ends. Null shows the
            // notice and clears currentXml, so the same program is reloaded in full the next time
            // it is sent. A string equal to currentXml only hides the notice and returns.
            this.Dispatcher.Invoke(new Action<object>((arg) =>
            {
                try
                {
                    if (data == null)
                    {
                        SetNoProgram(true);
                        currentXml = null;
                        return;
                    }

                    SetNoProgram(false);
                    if (data.ToString() == currentXml)
                    {
                        return;
                    }

                    string programXml = data as string;
                    currentXml = programXml;

                    string ledFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting/LED.xml");
                    if (System.IO.File.Exists(ledFilePath))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(ledFilePath);
                    }

                    // The player size is set before Reset and LoadData, so the loaded program is
                    // laid out for the current window size.
                    programPlayer.Width = this.Width;
                    programPlayer.Height = this.Height;
                    NTrace.LogAppMessage(App.AppName, $"windows3=>({programPlayer.Width},{programPlayer.Height})");
                    programPlayer.Reset();
                    programPlayer.LoadData(programXml);
                    // Temporary files are cleared after the new program has loaded and before it
                    // starts playing.
                    ClearPlayTempFiles();
                    programPlayer.Play();
                    UpdateProgramState();
                    // The advertisement data manager runs only while the loaded program contains
                    // an "adarea" element; any other program stops it.
                    if (programPlayer.IsContainElement("adarea"))
                    {
                        AdvertisementDateManager.Start();
                    }
                    else
                    {
                        AdvertisementDateManager.Stop();
                    }

                    #region Do PlayerIniting
                    SetNoProgram(false);
                    #endregion
                }
                catch (ThreadAbortException)
                {

                }
                catch (System.Exception ex)
                {
                    // Forgotten, so that the same program pushed again is loaded again.
                    currentXml = null;
                    NTrace.LogAppError(App.AppName, ex);
                }

            }), data);
            // After about five seconds the pointer is moved out of the way again on a pool thread,
            // without blocking the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Thread.Sleep(5000);
                    User32.SetCursorPos(-20, -20);
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Same steps as SetProgram, but without the null and duplicate checks, so the current
        /// program is always reloaded at the new window size.
        /// </summary>
        public void SetProgram_fromsizeChanged(Object data)
        {
            this.Dispatcher.Invoke(new Action<object>((arg) =>
            {
                try
                {
                    SetNoProgram(false);

                    string programXml = data as string;
                    currentXml = programXml;

                    string ledFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting/LED.xml");
                    if (System.IO.File.Exists(ledFilePath))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(ledFilePath);
                    }

                    programPlayer.Width = this.Width;
                    programPlayer.Height = this.Height;
                    NTrace.LogAppMessage(App.AppName, $"windows3=>({programPlayer.Width},{programPlayer.Height})");
                    programPlayer.Reset();
                    programPlayer.LoadData(programXml);
                    ClearPlayTempFiles();
                    programPlayer.Play();
                    UpdateProgramState();
                    if (programPlayer.IsContainElement("adarea"))
                    {
                        AdvertisementDateManager.Start();
                    }
                    else
                    {
                        AdvertisementDateManager.Stop();
                    }

                    #region Do PlayerIniting
                    SetNoProgram(false);
                    #endregion
                }
                catch (ThreadAbortException)
                {

                }
                catch (System.Exception ex)
                {
                    // Forgotten, so that the same program pushed again is loaded again.
                    currentXml = null;
                    NTrace.LogAppError(App.AppName, ex);
                }

            }), data);
            User32.SetCursorPos(-20, -20);


        }
        /// <summary>
        /// Deletes .id, .vbm, .in and .ts files in the assembly folder. A file is deleted only when
        /// exclusive access can be obtained, so files still held open by another handle stay for a
        /// later pass.
        /// </summary>
        private void ClearPlayTempFiles()
        {
            string appFolder = FileHelper.AssemblyFolder;
            string[] idFiles = Directory.GetFiles(appFolder, "*.id");
            foreach (string file in idFiles)
            {
                if (FileHelper.CanNonShareAccess(file))
                {
                    FileHelper.TryDeleteFile(file);
                }
            }
            string[] vbmFiles = Directory.GetFiles(appFolder, "*.vbm");
            foreach (string file in vbmFiles)
            {
                if (FileHelper.CanNonShareAccess(file))
                {
                    FileHelper.TryDeleteFile(file);
                }
            }
            string[] inFiles = Directory.GetFiles(appFolder, "*.in");
            foreach (string file in inFiles)
            {
                if (FileHelper.CanNonShareAccess(file))
                {
                    FileHelper.TryDeleteFile(file);
                }
            }
            string[] tsFiles = Directory.GetFiles(appFolder, "*.ts");
            foreach (string file in tsFiles)
            {
                if (FileHelper.CanNonShareAccess(file))
                {
                    FileHelper.TryDeleteFile(file);
                }
            }
        }
        /// <summary>
        /// 设置弹出式文本消息节目
        /// </summary>
        /// <param name="programXml"></param>
        public void SetTextProgram(Object data)
        {
            // The program text reaches the UI thread as the Invoke argument and is loaded by
            // LoadTextData.
            this.Dispatcher.Invoke(new Action<object>((arg) =>
            {
                string programXml = arg as string;
                programPlayer.LoadTextData(programXml);
            }), data);

        }

        /// <summary>
        /// 停止节目
        /// </summary>
        public void StopProgram()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                programPlayer.Stop();
                UpdateProgramState();
            }));
        }

        /// <summary>
        /// 停止弹出式消息节目
        /// </summary>
        public void StopTextProgram()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Removes only the inserted text message; the main program keeps playing.
                programPlayer.RemoveInsertText();
            }));
        }

        #region 回收图标
        /// <summary>
        /// 退出关闭系统
        /// </summary>
        public void Exit()
        {
            // Close raises Window_Closing, which resets the player and stops the server.
            // Environment.Exit(0) then ends the whole process, so nothing after it runs.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Close();
                UpdateProgramState();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.Environment.Exit(0);
            }));
        }

        #endregion

        /// <summary>
        /// 获取播放器状态
        /// </summary>
        /// <returns></returns>
        public List<RendaDex.Media.Model.Other.ElementStatus> GetPlayerStatus()
        {
            // Returns the per-element status list straight from the player.
            return programPlayer.GetElementsStatus();
        }

        public string GetProgramState()
        {
            // Returns the same text that UpdateProgramState sends as "PlayerProgramInfo".
            return programPlayer.GetCurrentState().ToString();
        }
        #endregion

        /// <summary>
        /// Each wait on guardSignal is answered by one release of guardAnswer. Because both semaphores have a maximum
        /// of 1, every signal on UIGuard1 from a peer process lets it receive one signal on
        /// UIGuard2 while this loop is running. Exceptions are logged and the loop continues.
        /// </summary>
        private void AliveRoutine()
        {
            guardSignal = new Semaphore(0, 1, "RendaDex.Media.Terminal.UIGuard1");
            guardAnswer = new Semaphore(0, 1, "RendaDex.Media.Terminal.UIGuard2");
            while (true)
            {
                try
                {
                    guardSignal.WaitOne();

                    try
                    {
                        // If guardAnswer is already at its maximum count of 1 because the peer has not
                        // consumed the last release, Release throws. The exception is logged and
                        // the loop waits again.
                        guardAnswer.Release();
                    }
                    catch (ThreadAbortException)
                    {

                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError(App.AppName, ex);
                    }
                }
                catch (ThreadAbortException)
                {

                }
                catch (Exception ex)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
            }
        }


        /// <summary>
        /// Uses the local print server to open the named queue and returns the first job whose
        /// IsPrinting is true. It returns null when no job is printing or when any call fails; a
        /// failure is shown in a message box.
        /// </summary>
        public PrintSystemJobInfo GetCurrentJob(string printName)
        {
            PrintSystemJobInfo currentJob = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    PrintServer ps = new PrintServer();
                    PrintQueue pq = ps.GetPrintQueue(printName);
                    PrintJobInfoCollection jobs = pq.GetPrintJobInfoCollection();
                    foreach (PrintSystemJobInfo job in jobs)
                    {
                        if (job.IsPrinting)
                        {
                            currentJob = job;
                            break;
                        }
                    }
                    // The server is disposed only when the lookup succeeds; the job returned to
                    // the caller is still used after that.
                    ps.Dispose();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            }));
            return currentJob;
        }

        /// <summary>
        /// Runs on the UI thread like the job lookup, and returns true only when both jobs have the
        /// same JobIdentifier.
        /// </summary>
        public bool Compte(PrintSystemJobInfo job1, PrintSystemJobInfo job2)
        {
            bool sameJob = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                sameJob = job1.JobIdentifier == job2.JobIdentifier;
            }));
            return sameJob;
        }

        public void CancelJob(PrintSystemJobInfo job)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The job is cancelled and then disposed, so the caller must not use the job
                // object after this call.
                job.Cancel();
                job.Dispose();
            }));
        }

        public static void KillWindowsErrorForm_werfault()
        {
            // exeName comes out as "Player". Any process whose name contains "werfault" and whose
            // main window title contains "player", in any case, is killed.
            string exeName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.Combine(RendaDex.Media.Constant.FileHelper.AssemblyFolder, "Player.exe"));
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
            {
                if (!string.IsNullOrEmpty(process.ProcessName) && process.ProcessName.ToLower().Contains("werfault") && process.MainWindowTitle.ToLower().Contains(exeName.ToLower()))
                {
                    process.Kill();
                }
            }
        }


        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Pressing or releasing the mouse, or lifting a touch, inside the window restarts the
            // idle countdown.
            ReturnTimeListener.ResetReturnTime();
        }

        private void Window_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ReturnTimeListener.ResetReturnTime();
        }

        private void Window_TouchUp(object sender, System.Windows.Input.TouchEventArgs e) {
            ReturnTimeListener.ResetReturnTime();
        }



    }

    public partial class MessageForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The Win32 declarations and the layered and transparent style constants are available to
        /// CanPenetrate, which runs when the form loads.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(IntPtr hwnd, int nIndex, uint dwNewLong);

        [DllImport("user32", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32", EntryPoint = "SetLayeredWindowAttributes")]
        private static extern int SetLayeredWindowAttributes(IntPtr hwnd, int crKey, int bAlpha, int dwFlags);

        private int _size = 12;

        /// <summary>
        /// The font size is stored until Load, which runs when the form is first shown; it is
        /// applied then because txtMessage is ready by that point.
        /// </summary>
        public MessageForm(int size = 12)
        {
            InitializeComponent();
            _size = size;
        }

        private void MessageForm_Load(object sender, EventArgs e)
        {
            // Keeps the designer's font family and changes only the size.
            txtMessage.Font = new Font(txtMessage.Font.Name, _size);
            CanPenetrate();
        }

        private void MessageForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Appends the message followed by CRLF, so each call adds one line. When called from
        /// another thread, the append is marshalled to the control's thread.
        /// </summary>
        public void AddMessage(string message)
        {
            if (txtMessage.InvokeRequired)
            {
                txtMessage.Invoke(new Action(() =>
                {
                    txtMessage.AppendText(message + "\r\n");
                }));
                return;
            }
            txtMessage.AppendText(message + "\r\n");
        }

        /// <summary>
        /// Uses the same thread check as AddMessage, so the form can be cleared from any thread
        /// before new text is added.
        /// </summary>
        public void Clear()
        {
            if (txtMessage.InvokeRequired)
            {
                txtMessage.Invoke(new Action(() =>
                {
                    txtMessage.Clear();
                }));
                return;
            }
            txtMessage.Clear();
        }
    }
}
