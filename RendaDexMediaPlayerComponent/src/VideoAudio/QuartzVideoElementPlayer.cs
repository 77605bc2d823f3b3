/*
 * Plays a playlist of video files by launching an external player executable as a separate process
 * for each file, placed over this element's screen area. Prepare builds the list from element
 * data, and Play starts at a saved resume index or at the current one. PlayFile kills the previous
 * process, starts a new one and then starts a background monitor thread. That thread polls every
 * 500 ms and, once no player process with the current arguments is running, advances to the next
 * file through PlayContinue_Thread on the UI thread. A 2-second timer looks for system error
 * windows, closes them, and either skips to the next file or shows a notice when the list has only
 * one file.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Serialization;
using RendaDex.Media.Win32.API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Timer = System.Timers.Timer;

namespace RendaDex.Media.PlayerComponent.VideoAudio
{
    /// <summary>
    /// QuartzVideoElementPlayer
    /// </summary>
    [System.ComponentModel.Description("video")]
    public class QuartzVideoElementPlayer : BaseElementView, IStatusable
    {
        #region Fields
        /// <summary>
        /// Used only to post WM_CLOSE to error windows found by HasWindowsError.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        /// <summary>
        /// Playable items only: Prepare adds an entry just when its file exists on disk, so indexes
        /// here can differ from indexes in data.Items.
        /// </summary>
        List<PlayFileListItem> srcFileList = new List<PlayFileListItem>();

        private PlayerComponent.Controls.TextControl tcText;
        private bool IsShowTCText = false;
        private ElementStatus CurrentStatus = null;
        private ElementData data = null;
        private IDataProvider mDataProvider = null;
        /// <summary>
        /// Position in srcFileList of the file being played; PlayContinue_Thread advances it and
        /// wraps it modulo the list count.
        /// </summary>
        int CurrentIndex = 0;
        /// <summary>
        /// Resume index from TryGetCacheIndex; -1 means no resume. Play consumes it once and resets
        /// it to -1.
        /// </summary>
        int CacheIndex = -1;
        string AppID = string.Empty;
        /// <summary>
        /// Cached main window of the player process; KillExe resets it to zero so GetVideoHandle
        /// looks up the next process's window.
        /// </summary>
        IntPtr videoHandle = IntPtr.Zero;
        object lckVideoHandler = new object();
        private VideoPlayerArgs VideoPlayerArgs = null;
        Process videoProcess = null;
        private const int Timeout = 5000;
        /// <summary>
        /// Custom message ids sent to the player window through User32.Send for play, pause and
        /// close respectively.
        /// </summary>
        private const int QVP_MSG_PLAY = 34970;
        private const int QVP_MSG_PAUSE = 34971;
        private const int QVP_MSG_CLOSE = 34973;
        Timer errorTimer = null;
        object errortime_lckObj = new object();
        /// <summary>
        /// Set when an error dialog has been handled, so later ticks take no action;
        /// PlayContinue_Thread and Play clear it for the next file.
        /// </summary>
        bool errortime_hasRun = false;
        int WM_CLOSE = 0x0010;
        /// <summary>
        /// Screen position computed once by tryGetWindows; PointF.Empty means not yet computed, so
        /// a position of exactly (0,0) is recomputed on every call.
        /// </summary>
        System.Drawing.PointF cachedPosition = System.Drawing.PointF.Empty;
        private Thread Ctimer = null;
        private bool Ctimer_ThreadRunning = false;
        object Ctimer_lckThreadRunning = new object();
        /// <summary>
        /// Set by the monitor thread when it has advanced the playlist, which ends its loop; reset
        /// each time the thread starts.
        /// </summary>
        bool player_continue_hasrun = false;
        Window hostWindow = null;
        /// <summary>
        /// Cached HWND of the WPF window hosting this element, filled on the first read of
        /// CurrentHandler.
        /// </summary>
        IntPtr currentHandler = IntPtr.Zero;
        #endregion ;
        /// <summary>
        /// QuartzVideoElementPlayer
        /// </summary>
        public QuartzVideoElementPlayer()
            : base()
        {
            // The error timer starts at construction, before Prepare or Play, and the text overlay
            // is added hidden so ShowtcText only needs to fill and reveal it.
            try
            {
                this.Margin = new Thickness(0d);
                NTrace.LogAppMessage(LogFileTag.Player, "QuartzVideoElementPlayer>>>>>>>>执行了一次");
                tcText = new PlayerComponent.Controls.TextControl();
                Children.Add(tcText);
                tcText.Visibility = Visibility.Hidden;
                errorTimerStart();
                Panel.SetZIndex(this, 1);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
        }
        /// <summary>
        /// Builds a red, centered, stretched text overlay the size of this element with the
        /// unsupported-format notice; called from the error timer through the dispatcher because it
        /// touches WPF controls.
        /// </summary>
        private void ShowtcText()
        {
            tcText.IsHitTestVisible = false;
            tcText.Size = new System.Windows.Size(this.Width, this.Height);
            tcText.Model = new TextModel();
            tcText.Model.FontName = "宋体";
            tcText.Model.FontSize = 32;
            tcText.Model.IsStretch = true;
            tcText.Model.IsTransparent = true;
            tcText.Model.Foreground = Color.FromRgb(255, 0, 0);
            tcText.Model.CutLen = Int32.MaxValue;
            tcText.Model.Align = TextModel.AlignType.Center;
            tcText.Model.Content = "该视频格式不支持。";
            tcText.IsHitTestVisible = true;
            tcText.Initialize();
            tcText.Show();
            tcText.Visibility = Visibility.Visible;
            IsShowTCText = true;
        }
        /// <summary>
        /// Bounds-checked read under the list lock: any index below zero or at or past Count yields
        /// null instead of throwing. The helpers below map null to an empty string or a volume of
        /// 100.
        /// </summary>
        private PlayFileListItem tryGetItem_FromsrcFileList(int index)
        {
            lock (srcFileList)
            {
                if (index < 0) return null;
                if (index >= srcFileList.Count) return null;
                return srcFileList[index];
            }
        }
        private string tryGetFile_FromsrcFileList(int index)
        {
            PlayFileListItem playItem = tryGetItem_FromsrcFileList(index);
            if (playItem == null) return string.Empty;
            return playItem.ItemFile;
        }
        private string tryGetFileID_FromsrcFileList(int index)
        {
            PlayFileListItem playItem = tryGetItem_FromsrcFileList(index);
            if (playItem == null) return string.Empty;
            return playItem.ItemID;
        }
        private int tryGetVolume_FromsrcFileList(int index)
        {
            PlayFileListItem playItem = tryGetItem_FromsrcFileList(index);
            if (playItem == null) return 100;
            return playItem.Volume;
        }
        /// <summary>
        /// Maps a playlist index back to the raw "src" attribute of the matching data item by id;
        /// returns null when no data item has that id. The monitor thread treats a null or empty
        /// result as "not yet finished".
        /// </summary>
        private string tryGetItemFileSrc(int index)
        {
            var itemID = tryGetFileID_FromsrcFileList(index);
            var item = data.Items.Find(it => it["id"] == itemID);
            return item == null ? null : item["src"];
        }
        #region errorTimer

        /// <summary>
        /// Creates the timer lazily and returns if it is already running. The handler is removed
        /// before it is added, so stopping and restarting never attaches it twice. It fires every
        /// 2000 ms until stopped.
        /// </summary>
        private void errorTimerStart()
        {
            if (errorTimer is null)
            {
                errorTimer = new Timer();
            }
            if (errorTimer.Enabled) return;
            errorTimer.Interval = 2000;
            errorTimer.Elapsed -= new ElapsedEventHandler(errorTimer_Elapsed);
            errorTimer.Elapsed += new ElapsedEventHandler(errorTimer_Elapsed);
            errorTimer.AutoReset = true;
            errorTimer.Start();
        }

        private void errorTimerStop()
        {
            if (errorTimer is null)
            {
                return;
            }
            if (!errorTimer.Enabled) return;
            errorTimer.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread, and the lock serializes overlapping ticks.
        /// HasOtherException runs only when HasWindowsError returns false.
        /// </summary>
        private void errorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (errortime_lckObj)
                {
                    if (HasWindowsError() || HasOtherException())
                    {
                        // A second tick may detect the same dialog before the playlist advances;
                        // the flag makes it return without acting.
                        if (errortime_hasRun) return;
                        errortime_hasRun = true;
                        errorTimerStop();
                        // With a single file, skipping would replay the same failing file, so the
                        // overlay is shown and the timer stays stopped.
                        if (srcFileList.Count == 1)
                        {
                            Dispatcher.BeginInvoke(new Action(ShowtcText));
                            return;
                        }
                        // Drops the saved resume position before skipping, so the failed file is
                        // not resumed later. PlayContinue_Thread is posted to the UI thread
                        // asynchronously, and the timer restarts right away.
                        TryDeleteCacheFile();
                        PlayContinue_Thread("errorTimer_Elapsed");
                        errorTimerStart();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks for csrss-owned windows whose title contains the player executable name
        /// (lower-cased), closes the first one found with WM_CLOSE and reports true. Both name
        /// spellings are queried, and exceptions while reading a process are ignored.
        /// </summary>
        private bool HasWindowsError()
        {
            // VideoPlayerPath depends on cfg.Is4K, so this name is either the VideoPlayer or the
            // VideoPlayer2 executable.
            string playerName = Path.GetFileNameWithoutExtension(VideoPlayerPath).ToLower();

            Process[] processes = Process.GetProcessesByName("csrss.exe");
            foreach (var p in processes)
            {
                try
                {
                    string MainWindowTitle = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(MainWindowTitle)) continue;
                    NTrace.LogAppError(LogFileTag.Player, "HasWindowsError =>process1=>{0}", MainWindowTitle);
                    if (MainWindowTitle.ToLower().Contains(playerName))
                    {
                        SendMessage(p.MainWindowHandle, WM_CLOSE, 0, 0);
                        return true;
                    }
                }
                catch
                {
                }
            }
            processes = Process.GetProcessesByName("csrss");
            foreach (var p in processes)
            {
                try
                {
                    string MainWindowTitle = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(MainWindowTitle)) continue;
                    NTrace.LogAppError(LogFileTag.Player, "HasWindowsError =>process2=>{0}", MainWindowTitle);
                    if (MainWindowTitle.ToLower().Contains(playerName))
                    {
                        SendMessage(p.MainWindowHandle, WM_CLOSE, 0, 0);
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Scans error-reporting processes under both name spellings. Any without a window title is
        /// killed and skipped. The first whose title contains the fixed fragment is logged with the
        /// current file, killed, and reported as true.
        /// </summary>
        private bool HasOtherException()
        {
            Process[] processes = Process.GetProcessesByName("werfault.exe");
            foreach (var p in processes)
            {
                try
                {
                    string MainWindowTitle = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(MainWindowTitle))
                    {
                        p.Kill();
                        continue;
                    }
                    NTrace.LogAppError(LogFileTag.Player, "werfault1=>{0}", MainWindowTitle);
                    if (MainWindowTitle.ToLower().Contains("多媒体信息"))
                    {
                        string src = tryGetFile_FromsrcFileList(CurrentIndex);
                        NTrace.LogAppError(LogFileTag.Player, "werfault2=>{0}", src);
                        p.Kill();
                        return true;
                    }
                }
                catch
                {
                }
            }
            processes = Process.GetProcessesByName("werfault");
            foreach (var p in processes)
            {
                try
                {
                    string MainWindowTitle = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(MainWindowTitle))
                    {
                        p.Kill();
                        continue;
                    }
                    NTrace.LogAppError(LogFileTag.Player, "werfault2=>{0}", MainWindowTitle);
                    if (MainWindowTitle.ToLower().Contains("多媒体信息"))
                    {
                        string src = tryGetFile_FromsrcFileList(CurrentIndex);
                        NTrace.LogAppError(LogFileTag.Player, "werfault2=>{0}", src);
                        p.Kill();
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Reads a process's command line through a WMI Win32_Process query. Returns an empty
        /// string when no object matches or the property is null, because the resulting exception
        /// is swallowed; with several matches the last one wins.
        /// </summary>
        private string GetCommandLine(int processId)
        {
            System.Management.SelectQuery query = new System.Management.SelectQuery("SELECT * FROM Win32_Process WHERE ProcessID=" + processId.ToString());
            string commandLine = "";
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
            {
                System.Management.ManagementObjectCollection objectCollection = searcher.Get();
                foreach (System.Management.ManagementObject mo in objectCollection)
                {
                    try
                    {
                        commandLine = mo.Properties["CommandLine"].Value.ToString();
                    }
                    catch
                    {
                    }
                }
            }
            return commandLine;
        }
        /// <summary>
        /// The flag is checked and set under the lock, so at most one monitor thread runs. The
        /// thread is an STA background thread, so it does not keep the process alive.
        /// </summary>
        private void CtimerStart()
        {
            try
            {
                lock (Ctimer_lckThreadRunning)
                {
                    if (Ctimer_ThreadRunning)
                        return;
                    Ctimer_ThreadRunning = true;
                }
                Ctimer = new Thread(new ParameterizedThreadStart(cbCtimer_Thread));
                Ctimer.SetApartmentState(ApartmentState.STA);
                Ctimer.IsBackground = true;
                Ctimer.Start();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, "启动线程Ctimer失败！");
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
        }
        /// <summary>
        /// Clears the flag first and then aborts and joins the thread. A ThreadAbortException
        /// raised here is swallowed.
        /// </summary>
        private void CtimerStop()
        {
            try
            {
                lock (Ctimer_lckThreadRunning)
                {
                    if (!Ctimer_ThreadRunning)
                        return;
                    Ctimer_ThreadRunning = false;
                }
                Ctimer.Abort();
                Ctimer.Join();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, "停止线程Ctimer失败！");
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
        }
        /// <summary>
        /// Monitor loop: every 500 ms it checks whether a player process with the current arguments
        /// still exists. When none is found, the file is taken as finished: the resume cache is
        /// deleted, a statistics line is written, and the playlist advances exactly once before the
        /// loop ends.
        /// </summary>
        private void cbCtimer_Thread(object state)
        {
            try
            {
                player_continue_hasrun = false;
                NTrace.LogAppMessage(LogFileTag.Player, "cbCtimer_Thread=>监听线程启动了！");
                for (; ; )
                {
                    try
                    {
                        if (player_continue_hasrun) break;
                        // Stop sets STOPED and Release sets NONE, so either one ends the loop on
                        // its next pass, even if the abort does not reach it.
                        if (CurrentState == PlayState.STOPED || CurrentState == PlayState.NONE) break;
                        Thread.Sleep(500);
                        var src = tryGetItemFileSrc(CurrentIndex);
                        // HasRunning runs a WMI query per matching process on each pass, so a
                        // running player costs one query per process every half second.
                        if (HasRunning() || string.IsNullOrEmpty(src))
                        {
                            continue;
                        }
                        TryDeleteCacheFile();
                        PlayerLog.Statistic_WriteLog(cfg.LogSize, "video", mDataProvider.ProgramID, src);
                        player_continue_hasrun = true;
                        PlayContinue_Thread("cbCtimer_Thread");
                        NTrace.LogAppMessage(LogFileTag.Player, "cbCtimer_Thread=>正常退出====>{0}", src);
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError(LogFileTag.Player, "运行线程Ctimer过程中出错！");
                        NTrace.LogAppError(LogFileTag.Player, ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, "运行线程Ctimer过程中出错2！");
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
            finally
            {
                // Clearing the flag on every exit path lets the CtimerStart in PlayFile's finally
                // block start a new monitor for the next file.
                lock (Ctimer_lckThreadRunning)
                {
                    Ctimer_ThreadRunning = false;
                }
            }
        }
        /// <summary>
        /// Returns the element's top-left in screen units as host window Left + Margin.Left + this
        /// element's Canvas.Left, and the same for Top. Example: Left 100, Margin.Left 10,
        /// Canvas.Left 200 gives X = 310. The result is cached, so a later move of the window is
        /// not reflected.
        /// </summary>
        private System.Windows.Point tryGetWindows()
        {
            if (cachedPosition != System.Drawing.PointF.Empty)
            {
                return new Point(cachedPosition.X, cachedPosition.Y);
            }
            System.Windows.Point result;
            if (hostWindow != null)
            {
                // This check only logs; the sum below is computed either way.
                if (double.IsNaN(hostWindow.Margin.Top) || double.IsNaN(hostWindow.Margin.Left) || double.IsNaN(hostWindow.Left) || double.IsNaN(hostWindow.Top) || Canvas.LeftProperty == null || Canvas.TopProperty == null)
                {
                    NTrace.LogAppMessage(LogFileTag.Player, "windows的区域未获取到");
                }
                result = new Point(hostWindow.Left + hostWindow.Margin.Left + double.Parse(this.GetValue(Canvas.LeftProperty).ToString()), hostWindow.Top + hostWindow.Margin.Top + double.Parse(this.GetValue(Canvas.TopProperty).ToString()));
                NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>3-1====>{0},{1}", result.X, result.Y);
                cachedPosition.X = (float)result.X;
                cachedPosition.Y = (float)result.Y;
                return result;
            }
            // Repeats only when GetWindow leaves hostWindow null and there is no
            // Application.Current; in every other case it makes one pass and breaks.
            while (true)
            {
                try
                {
                    if (hostWindow == null) hostWindow = Window.GetWindow(this);
                }
                catch
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
                if (hostWindow == null)
                {
                    if (System.Windows.Application.Current == null) continue;
                    // Fallback: picks the first application window whose full type name matches
                    // the terminal main window, compared case-insensitively, and logs every window
                    // it inspects.
                    foreach (Window item in System.Windows.Application.Current.Windows)
                    {
                        NTrace.LogAppMessage(LogFileTag.Player, "1tryGetWindows=>{0}", item.GetType().Namespace);
                        NTrace.LogAppMessage(LogFileTag.Player, "2tryGetWindows=>{0}", item.Name);
                        NTrace.LogAppMessage(LogFileTag.Player, "3tryGetWindows=>{0}", item.GetType().ToString());
                        if (item.GetType().FullName.ToLower() == ("RendaDex.Media.Terminal.Player.MainWindow").ToLower())
                        {
                            hostWindow = item;
                            break;
                        }
                    }
                }
                break;
            }
            if (double.IsNaN(hostWindow.Margin.Top) || double.IsNaN(hostWindow.Margin.Left) || double.IsNaN(hostWindow.Left) || double.IsNaN(hostWindow.Top) || Canvas.LeftProperty == null || Canvas.TopProperty == null)
            {
                NTrace.LogAppMessage(LogFileTag.Player, "windows的区域未获取到");
            }
            result = new Point(hostWindow.Left + hostWindow.Margin.Left + double.Parse(this.GetValue(Canvas.LeftProperty).ToString()), hostWindow.Top + hostWindow.Margin.Top + double.Parse(this.GetValue(Canvas.TopProperty).ToString()));
            NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>3-2====>{0},{1}", result.X, result.Y);
            cachedPosition.X = (float)result.X;
            cachedPosition.Y = (float)result.Y;
            return result;
        }
        /// <summary>
        /// Identifies the player launched by PlayFile by its command line: a process of the player
        /// executable, searched with and without extension, counts only if its command line
        /// contains the current arguments from toBuildCmdArgsWithoutSave, compared
        /// case-insensitively.
        /// </summary>
        private bool HasRunning()
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(VideoPlayerPath));
            foreach (var p in processes)
            {
                try
                {
                    string commandLine = GetCommandLine(p.Id);
                    if (string.IsNullOrEmpty(commandLine)) continue;
                    if (commandLine.ToLower().Contains(VideoPlayerArgs.toBuildCmdArgsWithoutSave().ToLower()))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            processes = Process.GetProcessesByName(Path.GetFileName(VideoPlayerPath));
            foreach (var p in processes)
            {
                try
                {
                    string commandLine = GetCommandLine(p.Id);
                    if (string.IsNullOrEmpty(commandLine)) continue;
                    if (commandLine.ToLower().Contains(VideoPlayerArgs.toBuildCmdArgsWithoutSave().ToLower()))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing for a null or already exited process. Otherwise it sends the close message
        /// to the player window when a handle is known, then kills the process anyway. All
        /// exceptions are swallowed.
        /// </summary>
        private void KillByProcess(Process p)
        {
            try
            {
                if (p is null)
                {
                    return;
                }
                if (p.HasExited)
                {
                    return;
                }
                if (videoHandle != IntPtr.Zero)
                {
                    User32.Send(videoHandle, QVP_MSG_CLOSE, "Close");
                }
                NTrace.LogAppMessage(LogFileTag.Player, "p.StartInfo.Arguments=>{0}", p.StartInfo.Arguments);
                p.Kill();
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
            }
        }
        /// <summary>
        /// Must run before Play, because it sets data, CurrentStatus and the playlist that Play and
        /// PlayFile read. Every item with an id gets a WAITING status entry, but only items whose
        /// file exists enter srcFileList.
        /// </summary>
        public override void Prepare()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            AppID = data["id"];
            VideoClosedMsg.tryClearMSG(AppID);
            CurrentStatus.Typename = data["type"];
            mDataProvider = element.DataProvider;
            srcFileList.Clear();
            foreach (var item in data.Items)
            {
                string itemID = item["id"];
                if (string.IsNullOrEmpty(itemID)) continue;
                int volume = 100;
                // A missing or unparsable volume falls back to 100; a volume of 0 later makes
                // PlayFile launch the player muted.
                if (!int.TryParse(item["volume"], out volume)) volume = 100;
                // Example: prefix "media\" and src "v/a.mp4" give "media\v\a.mp4".
                string itemFileSrc = element.DataProvider.FilePrefix + item["src"].Replace("/", "\\");
                if (!string.IsNullOrEmpty(itemFileSrc))
                {
                    if (File.Exists(itemFileSrc))
                        srcFileList.Add(new PlayFileListItem(itemID, itemFileSrc, volume));
                }
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                {
                    ID = item["id"],
                    Src = item["src"],
                    Status = "WAITING"
                });
            }
            Panel.SetZIndex(this, ElementZIndex.VideoFull);
            TryGetCacheIndex();
        }
        /// <summary>
        /// With resume enabled, picks the first playlist index that has a saved position entry
        /// whose ItemID equals that item's file path, compared case-insensitively. Otherwise, or on
        /// any error, it leaves -1.
        /// </summary>
        private void TryGetCacheIndex()
        {
            try
            {
                if (!cfg.CanPlaycontinue)
                {
                    CacheIndex = -1;
                    return;
                }
                for (int i = 0; i < srcFileList.Count; i++)
                {
                    var item = srcFileList[i];
                    var itemID = item.ItemID;
                    var itemFile = item.ItemFile;
                    var savedPosition = ProgramVideoPosition.TryGetProgramVideoPosition(itemID);
                    if (savedPosition is null || savedPosition.VideoPositions.Count == 0) continue;
                    for (int j = 0; j < savedPosition.VideoPositions.Count; j++)
                    {
                        if (savedPosition.VideoPositions[j].ItemID.ToLower() == itemFile.ToLower())
                        {
                            CacheIndex = i;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, ex);
                CacheIndex = -1;
            }
        }
        /// <summary>
        /// From another thread it reposts itself asynchronously to the dispatcher and returns, so
        /// the advance always runs on the UI thread.
        /// </summary>
        void PlayContinue_Thread(string msg)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                NTrace.LogAppMessage(LogFileTag.Player, "PlayContinue_Thread===>返回");
                CB_STR cb = new CB_STR(PlayContinue_Thread);
                Dispatcher.BeginInvoke(cb, msg);
                return;
            }
            CurrentIndex += 1;
            // Example: 3 files with index 2 gives 3 % 3 = 0. With an empty list the index only
            // grows, and PlayFile returns early.
            if (srcFileList.Count > 0) CurrentIndex %= srcFileList.Count;
            errortime_hasRun = false;
            bool completed = false;
            // Wrapping to 0 means a full pass ended; if element.OnComplate returns true, no
            // further file is launched.
            if (CurrentIndex == 0)
            {
                completed = element.OnComplate();
            }
            if (!completed) PlayFile();
        }
        /// <summary>
        /// With no data items it reports empty completion at once. From PAUSED it only sends the
        /// play message to the existing player window. From any other state except PLAYING it
        /// starts the error timer, applies the resume index once and launches the current file.
        /// </summary>
        public override void Play()
        {
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                element.EmptyComplate();
                return;
            }
            if (CurrentState == PlayState.PLAYING) return;
            if (CurrentState == PlayState.PAUSED)
            {
                User32.Send(GetVideoHandle(), QVP_MSG_PLAY, "Play");
                CurrentState = PlayState.PLAYING;
                return;
            }
            base.Play();
            CurrentState = PlayState.PLAYING;
            errortime_hasRun = false;
            errorTimerStart();
            if (CacheIndex != -1)
            {
                if (srcFileList.Count > 0)
                {
                    CurrentIndex = CacheIndex;
                    CurrentIndex %= srcFileList.Count;
                    CacheIndex = -1;
                }
            }
            PlayFile();
        }
        /// <summary>
        /// Only PLAYING moves to PAUSED; the player process stays alive and only receives the pause
        /// message.
        /// </summary>
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                User32.Send(GetVideoHandle(), QVP_MSG_PAUSE, "Pause");
                CurrentState = PlayState.PAUSED;
            }
        }
        /// <summary>
        /// The state is set before the monitor is stopped so its loop also sees the stop condition.
        /// The process is killed last, and every exception is swallowed.
        /// </summary>
        public override void Stop()
        {
            try
            {
                ResetPlayStatus(ref CurrentStatus);
                CurrentState = PlayState.STOPED;
                CtimerStop();
                errorTimerStop();
                KillExe();
            }
            catch (ThreadAbortException)
            {
            }
            catch
            { }
        }
        /// <summary>
        /// The repeated stop and kill calls return at once when already done, because each checks
        /// its own flag, enabled state or null process. The timer is disposed after it has been
        /// stopped.
        /// </summary>
        public override void Release()
        {
            lock (this)
            {
                try
                {
                    CurrentState = PlayState.NONE;
                    Stop();
                    KillExe();
                    CtimerStop();
                    errorTimerStop();
                    errorTimer.Dispose();
                    base.Release();
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// PlayFile sets AppID to the current item's id, so this drops the saved position and the
        /// pvp_&lt;id&gt;.vp file of the file being played. An empty AppID does nothing.
        /// </summary>
        void TryDeleteCacheFile()
        {
            try
            {
                if (string.IsNullOrEmpty(AppID)) return;
                ProgramVideoPosition.Delete(AppID);
                FileHelper.DeleteFile(Path.Combine(FileHelper.AssemblyFolder, $"pvp_{AppID}.vp"));
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
        }
        ///原子事件：切换时，正在播放的继续播放新的视频（或重复播放当前视频）
        void PlayFile()
        {
            // Unlike PlayContinue_Thread, this marshals synchronously with Dispatcher.Invoke, so
            // the calling thread waits until the launch finishes.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>子线程返回");
                CB cb = new CB(PlayFile);
                Dispatcher.Invoke(cb);
                return;
            }
            try
            {
                // The previous player is killed and messages are pumped for about 100 ms before
                // the new process starts, so the HasRunning argument match is not taken by the old
                // process.
                KillExe();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
                NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>1");
                // On this early return the finally block still starts the monitor, and it keeps
                // polling because the source lookup stays empty.
                if (srcFileList.Count == 0)
                {
                    NTrace.LogAppMessage(LogFileTag.Player, "srcFileList.Count == 0");
                    return;
                }
                var itemID = tryGetFileID_FromsrcFileList(CurrentIndex);
                // Only the item being launched is marked PLAYING; every other status entry,
                // including entries for files missing from disk, is set to WAITING.
                foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
                {
                    if (itemStatus.ID == itemID)
                    {
                        itemStatus.Status = "PLAYING";
                    }
                    else
                    {
                        itemStatus.Status = "WAITING";
                    }
                }
                var playItem = tryGetItem_FromsrcFileList(CurrentIndex);
                if (playItem == null)
                {
                    NTrace.LogAppMessage(LogFileTag.Player, "tmpItem == null; index={0}", CurrentIndex);
                    return;
                }
                AppID = playItem.ItemID;
                var position = tryGetWindows();
                // The arguments object is built once; later calls update position, size, id,
                // volume, mute, file and debug, while fields not reassigned here keep their values
                // from the first construction.
                if (VideoPlayerArgs == null)
                {
                    VideoPlayerArgs = new VideoPlayerArgs(playItem.ItemID, playItem.Volume, playItem.Volume == 0, playItem.ItemFile, 0, cfg.CanPlaycontinue, (int)position.X, (int)position.Y, element.width, element.height, cfg.PlayerMode, cfg.IsDebug, cfg.IsVideoMenu);
                }
                else
                {
                    VideoPlayerArgs.Left = (int)position.X;
                    VideoPlayerArgs.Top = (int)position.Y;
                    VideoPlayerArgs.Width = element.width;
                    VideoPlayerArgs.Height = element.height;
                    VideoPlayerArgs.Appid = playItem.ItemID;
                    VideoPlayerArgs.Volume = playItem.Volume;
                    VideoPlayerArgs.Mute = playItem.Volume == 0;
                    VideoPlayerArgs.VideoFile = playItem.ItemFile;
                    VideoPlayerArgs.IsDebug = cfg.IsDebug;
                }

                videoProcess = new Process();
                videoProcess.StartInfo.FileName = VideoPlayerPath;
                videoProcess.StartInfo.Arguments = VideoPlayerArgs.toBuildCmdArgs();
                videoProcess.StartInfo.WorkingDirectory = VideoPlayerFolder;
                videoProcess.Start();
                try
                {
                    // The process gets up to about 200 ms to settle, then GetVideoHandle may block
                    // the UI thread for up to 5000 ms while it polls for the window.
                    videoProcess.WaitForInputIdle(100);
                    Thread.Sleep(100);
                    IntPtr videoWnd = GetVideoHandle();
                    // The window is moved to the element's own x, y, width and height only when
                    // both this element's HWND and the player window were found; the launch
                    // arguments carry the screen position from tryGetWindows.
                    if (CurrentHandler != IntPtr.Zero && videoWnd != IntPtr.Zero)
                    {
                        NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>5============>2");
                        User32.MoveWindow(videoWnd, element.x, element.y, element.width, element.height, 1);
                    }
                    else
                    {
                        NTrace.LogAppMessage(LogFileTag.Player, "设置子窗体失败");
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>inner = {0}", ex.ToString());
                }
                NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>6 正在播放{0}", playItem.ItemFile);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                NTrace.LogAppMessage(LogFileTag.Player, "PlayFile===>7");
                NTrace.LogAppError(LogFileTag.Player, ex);
            }
            finally
            {
                NTrace.LogAppMessage(LogFileTag.Player, "启动正常====>开始启动监听线程");
                CtimerStart();
            }
        }
        /// <summary>
        /// Executable chosen by cfg.Is4K; HasRunning and HasWindowsError derive the process name
        /// from this path, so the choice also changes which processes they match.
        /// </summary>
        private string VideoPlayerPath
        {
            get
            {
                if (cfg.Is4K)
                {
                    return Path.Combine(FileHelper.AssemblyFolder, "VideoPlayer2.exe");
                }
                else
                {
                    return Path.Combine(FileHelper.AssemblyFolder, "VideoPlayer.exe");
                }
            }
        }
        private string VideoPlayerFolder
        {
            get
            {
                return FileHelper.AssemblyFolder;
            }
        }
        /// <summary>
        /// Obtained from the HwndSource of the visual, so it requires the element to be shown in a
        /// window; PlayFile uses it only as a non-zero check before moving the player window.
        /// </summary>
        public IntPtr CurrentHandler
        {
            get
            {
                if (currentHandler == IntPtr.Zero)
                {
                    currentHandler = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
                }
                return currentHandler;
            }
        }

        /// <summary>
        /// The finally block always clears the process and window handle, even when the kill fails,
        /// so the next launch starts from a clean state.
        /// </summary>
        private void KillExe()
        {
            try
            {
                KillByProcess(videoProcess);
            }
            catch (InvalidOperationException)
            {
            }
            catch (NotSupportedException)
            { }
            catch (Win32Exception)
            { }
            catch
            {
            }
            finally
            {
                videoProcess = null;
                videoHandle = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Polls the player's MainWindowHandle every 50 ms, pumping messages, until it is non-zero,
        /// the process is gone, or the 5000 ms budget is spent (at most 100 tries). Returns zero if
        /// no window was found, and caches a found handle.
        /// </summary>
        public IntPtr GetVideoHandle()
        {
            if (videoHandle != IntPtr.Zero) return videoHandle;
            videoHandle = IntPtr.Zero;
            int timeout = Timeout;
            while (true)
            {
                if (videoHandle != IntPtr.Zero || videoProcess == null || videoProcess.HasExited || timeout <= 0)
                    break;
                try
                {
                    if (videoHandle == IntPtr.Zero && videoProcess != null && !videoProcess.HasExited)
                    {
                        videoHandle = videoProcess.MainWindowHandle;
                    }
                }
                catch
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                    timeout -= 50;
                    continue;
                }
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                timeout -= 50;
            }
            return videoHandle;
        }
        /// <summary>
        /// Reparents the player window under the given handle; it gets the window through
        /// GetVideoHandle, so it may wait up to 5 s.
        /// </summary>
        public void SetParent(IntPtr mainHandle)
        {
            User32.SetParent(GetVideoHandle(), mainHandle);
        }
        /// <summary>
        /// Returns the live status object that PlayFile updates in place, not a snapshot.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
    /// <summary>
    /// One playable entry: the data item id, the resolved file path and the volume, where 0
    /// launches the player muted.
    /// </summary>
    public class PlayFileListItem
    {
        public string ItemID { get; set; }
        public string ItemFile { get; set; }
        public int Volume { get; set; }
        /// <summary>
        /// The default entry has empty id and path and full volume of 100.
        /// </summary>
        public PlayFileListItem()
            : this("", "", 100)
        {
        }
        public PlayFileListItem(string itemID, string itemFile, int volume)
        {
            this.ItemID = itemID;
            this.ItemFile = itemFile;
            this.Volume = volume;
        }
    }
}
