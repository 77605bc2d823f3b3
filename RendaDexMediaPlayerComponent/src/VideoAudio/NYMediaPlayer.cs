/*
 * Runs an external video player program inside a host window and reports when its playback ends.
 * PlayFile kills any earlier player process it started and launches VideoPlayer.exe, or
 * VideoPlayer2.exe when cfg.Is4K is set, with arguments built from VideoPlayerArgs. It then waits
 * for the player's main window, makes it a child of the host handle, moves it into place, and
 * starts a background thread that checks once per second through WMI whether a player process with
 * matching arguments still runs. A separate 2-second timer looks for player error dialogs and
 * werfault windows. Either path deletes the app's saved position data and raises PlayCompletd.
 * Stop and Relase block the monitor from restarting, stop both watchers, send a stop message and
 * kill the process.
 */
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Win32.API;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using Timer = System.Timers.Timer;
namespace RendaDex.Media.PlayerComponent.VideoAudio
{
    public class NYMediaPlayer
    {
        #region API
        /// <summary>
        /// 改变窗口的父类
        /// </summary>
        /// <param name="hWndChild"></param>
        /// <param name="hWndParent"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SetParent", ExactSpelling = true, CharSet = CharSet.Auto)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        #endregion
        #region ---
        /// <summary>
        /// 关闭窗口的消息
        /// </summary>
        const int WM_CLOSE = 0x10;
        /// <summary>
        /// Cached main window of the player. GetVideoHandle clears and refills it on every call,
        /// and KillExe resets it to zero.
        /// </summary>
        private IntPtr videoHandle = IntPtr.Zero;
        /// <summary>
        /// App id taken from the last PlayFile call. TryDeleteCacheFile uses it as the key for
        /// saved position data and does nothing while it is null or empty.
        /// </summary>
        private string appID;
        /// <summary>
        /// The only player process this instance controls. While it is null, GetVideoHandle returns
        /// IntPtr.Zero at once, so the Play, Pause and Stop messages go to a zero handle.
        /// </summary>
        private Process videoProcess = null;
        /// <summary>
        /// Time budget in milliseconds for GetVideoHandle. Each normal poll costs 50 and each
        /// failed poll costs 500, so there are at most 100 polls.
        /// </summary>
        private const int Timeout = 5000;
        private PlayerConfig cfg;
        /// <summary>
        /// Host window that receives the player as a child. When it is zero, PlayFile skips
        /// SetParent and MoveWindow and only logs.
        /// </summary>
        private IntPtr currentHandler = IntPtr.Zero;


        /// <summary>
        /// Arguments of the current play. HasRunning matches running command lines against them, so
        /// PlayFile must set them before the monitor thread starts.
        /// </summary>
        private VideoPlayerArgs currentArgs;
        /// <summary>
        /// The error timer starts here, so dialog checks run every 2 seconds even before the first
        /// PlayFile.
        /// </summary>
        public NYMediaPlayer(IntPtr mainHandler, ref PlayerConfig _cfg)
        {
            currentHandler = mainHandler;
            cfg = _cfg;
            errorTimerStart();
        }
        /// <summary>
        /// A null argument resumes the already running player by window message. Any other value
        /// starts a fresh player process.
        /// </summary>
        public void Play(VideoPlayerArgs playerArgs)
        {
            if (playerArgs == null)
            {
                User32.Send(GetVideoHandle(), 34970, "Play");
            }
            else
            {
                PlayFile(playerArgs);
            }

        }
        public event CB PlayCompletd;
        public void Pause()
        {
            User32.Send(GetVideoHandle(), 34971, "Pause");
        }
        /// <summary>
        /// Callers are the error timer's thread-pool thread and the monitor thread, never the
        /// host's UI thread. PlayCompletd handlers therefore run on those threads.
        /// </summary>
        private void PlayContinue_Thread(string msg)
        {
            NTrace.LogAppError("Player", "PlayContinue_Thread===>{0}", msg);

            if (PlayCompletd != null)
            {
                PlayCompletd();
            }
        }
        private string VideoPlayerPath
        {
            get
            {
                // The chosen name also drives the process and title lookups in HasRunning and
                // HasWindowsError. Changing cfg.Is4K during playback changes which processes they
                // find.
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
        private void PlayFile(VideoPlayerArgs args)
        {
            try
            {
                // Skipped when PlayFile runs on the monitor thread itself, for example from a
                // PlayCompletd handler, because that thread would otherwise abort itself.
                if (Ctimer != null && Ctimer != Thread.CurrentThread) CtimerStop();
                // Ends the previous player first, so that videoProcess and videoHandle refer only
                // to the new process.
                KillExe();
                // Re-arms the error handler so it can fire once for this new play. The following
                // start call returns early if the timer is still enabled.
                errortime_hasRun = false;
                errorTimerStart();
                this.currentArgs = args;
                appID = args.Appid;
                videoProcess = new Process();
                videoProcess.StartInfo.FileName = VideoPlayerPath;
                videoProcess.StartInfo.Arguments = args.toBuildCmdArgs();
                videoProcess.StartInfo.WorkingDirectory = VideoPlayerFolder;
                videoProcess.Start();
                try
                {
                    // Two short 100 ms waits, after which GetVideoHandle keeps polling for up to 5
                    // seconds for the window.
                    videoProcess.WaitForInputIdle(100);
                    Thread.Sleep(100);
                    var videoWindow = GetVideoHandle();
                    if (currentHandler != IntPtr.Zero && videoWindow != IntPtr.Zero)
                    {
                        NTrace.LogAppMessage("Player", "PlayFile===>5============>2");
                        // Reparents first so that the Left, Top, Width and Height values from args
                        // place the window in the host's client area.
                        User32.SetParent(videoWindow, currentHandler);
                        User32.MoveWindow(videoWindow, args.Left, args.Top, args.Width, args.Height, 1);
                    }
                    else
                    {
                        NTrace.LogAppMessage("Player", "设置子窗体失败");
                    }
                }
                catch
                {
                }
                NTrace.LogAppMessage("Player", "PlayFile===>6 正在播放{0}", args.VideoFile);

            }
            catch (Exception e)
            {
                NTrace.LogAppMessage("Player", "PlayFile===>7");
                NTrace.LogAppError("Player", e);
            }
            finally
            {
                // This block runs even when the launch threw. The new monitor then finds no
                // matching process after about one second and raises PlayCompletd.
                NTrace.LogAppMessage("Player", "PlayFile===>启动监听线程");
                {
                    lock (Ctimer_lckThreadRunning)
                    {
                        // Clears the flag so CtimerStart creates a thread. This matters when the
                        // old monitor thread called PlayFile and its flag is still set.
                        Ctimer_ThreadRunning = false;
                    }
                    CtimerStart();
                }
            }
        }
        public void Stop()
        {
            // Setting the flag makes CtimerStop attempt the abort. It also keeps CtimerStart from
            // creating a monitor until PlayFile clears the flag again.
            lock (Ctimer_lckThreadRunning)
            {
                Ctimer_ThreadRunning = true;
            }
            CtimerStop();
            errorTimerStop();
            // The stop message goes out before the kill, while the window may still exist.
            // GetVideoHandle can wait here for up to 5 seconds.
            User32.Send(GetVideoHandle(), 34972, "Stop");
            KillExe();
        }
        /// <summary>
        /// Repeats Stop's steps under lock(this). After Stop, the repeated calls return early:
        /// videoProcess is null, and the flag is cleared by the aborted thread's finally block.
        /// </summary>
        public void Relase()
        {
            lock (Ctimer_lckThreadRunning)
            {
                Ctimer_ThreadRunning = true;
            }
            lock (this)
            {
                Stop();
                KillExe();
                CtimerStop();
                errorTimerStop();
            };
        }


        #region errorTimer方法

        /// <summary>
        /// Serializes Elapsed callbacks. System.Timers.Timer raises them on thread-pool threads,
        /// and these can overlap when a check takes longer than 2 seconds.
        /// </summary>
        private Object errortime_lckObj = new Object();
        private Timer errorTimer;
        //防止多次重复操作Errortime
        bool errortime_hasRun = false;
        private void errorTimerStart()
        {
            try
            {
                if (errorTimer == null)
                {
                    errorTimer = new Timer();
                }
                // An enabled timer is left untouched, so repeated starts neither reset its
                // interval nor restart its period.
                if (errorTimer.Enabled)
                {
                    return;
                }
                //将计时器的间隔设置为两秒
                errorTimer.Interval = 2000;
                //计时器过了时间间隔后触发函数
                errorTimer.Elapsed -= cbErrorTimer;
                // The removal just before this line keeps exactly one handler attached however
                // many times the timer is started.
                errorTimer.Elapsed += cbErrorTimer;
                // 始终重复执行计时器操作。
                errorTimer.AutoReset = true;
                //开启计时
                errorTimer.Start();
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Player", "启动线程errorTime失败！");
                NTrace.LogAppError("Player", e);
            }
        }
        private void errorTimerStop()
        {
            try
            {
                if (errorTimer == null)
                {
                    return;
                }
                if (!errorTimer.Enabled)
                {
                    return;
                }
                errorTimer.Stop();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Player", "停止线程errorTime失败！");
                NTrace.LogAppError("Player", e);
            }
        }
        /// <summary>
        /// Checks for a player error dialog first. Because of the || operator, HasOtherException
        /// only runs, and only kills werfault processes, when no such dialog was found.
        /// </summary>
        void cbErrorTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (errortime_lckObj)
                {
                    if (HasWindowsError() || HasOtherException())
                    {
                        if (errortime_hasRun)
                        {
                            return;
                        }
                        errortime_hasRun = true;//已经跑了
                        // Stops ticks while the cache is deleted and PlayCompletd handlers run,
                        // then restarts them. Further detections stay ignored until PlayFile
                        // resets errortime_hasRun.
                        errorTimerStop();
                        TryDeleteCacheFile();
                        PlayContinue_Thread("errorTimer_Elapsed");
                        errorTimerStart();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch
            {
            }
        }
        /// <summary>
        /// windows 异常
        /// </summary>
        /// <returns></returns>
        private bool HasWindowsError()
        {
            // The key is the player name without extension, for example "VideoPlayer2" when Is4K
            // is set. It is matched case-insensitively inside csrss window titles.
            var key = Path.GetFileNameWithoutExtension(VideoPlayerPath);
            Process[] process;
            process = Process.GetProcessesByName("csrss.exe");
            NTrace.LogAppError("Player", "process0000=>{0}", process.Length);
            foreach (Process p in process)
            {
                try
                {
                    string title = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(title))
                    {
                        continue;
                    }
                    NTrace.LogAppError("Player", "process1=>{0}", title);
                    if (title.ToLower().Contains(key.ToLower()))
                    {
                        // Closes the first matching dialog with WM_CLOSE and reports true. Later
                        // matches wait for the next tick.
                        SendMessage(p.MainWindowHandle, WM_CLOSE, 0, 0);
                        return true;
                    }
                }
                catch
                {
                }
            }

            // Same scan as above, with the process name given without an extension.
            process = Process.GetProcessesByName("csrss");
            NTrace.LogAppError("Player", "process1111=>{0}", process.Length);
            foreach (Process p in process)
            {
                try
                {
                    string title = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(title))
                    {
                        continue;
                    }
                    NTrace.LogAppError("Player", "process2=>{0}", title);
                    if (title.ToLower().Contains(key.ToLower()))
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
        /// 其它系统异常
        /// </summary>
        /// <returns></returns>
        private bool HasOtherException()
        {
            Process[] process;
            process = Process.GetProcessesByName("werfault.exe");
            NTrace.LogAppError("Player", "werfault1=>{0}", process.Length);
            foreach (Process p in process)
            {
                try
                {
                    string title = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(title))
                    {
                        p.Kill();
                        continue;
                    }
                    NTrace.LogAppError("Player", "werfault1=>{0}", title);
                    if (title.ToLower().Contains("多媒体信息"))
                    {
                        p.Kill();
                        return true;
                    }
                }
                catch
                {
                }
            }

            process = Process.GetProcessesByName("werfault");
            NTrace.LogAppError("Player", "werfault2=>{0}", process.Length);
            foreach (Process p in process)
            {
                try
                {
                    string title = p.MainWindowTitle;
                    if (string.IsNullOrEmpty(title))
                    {
                        p.Kill();
                        continue;
                    }
                    NTrace.LogAppError("Player", "werfault2=>{0}", title);
                    if (title.ToLower().Contains("多媒体信息"))
                    {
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

        #region 监听线程
        /// <summary>
        /// True while a monitor thread is live, and also while Stop or Relase holds the monitor
        /// off. It is read and written only under Ctimer_lckThreadRunning.
        /// </summary>
        bool Ctimer_ThreadRunning = false;
        private Thread Ctimer;
        private object Ctimer_lckThreadRunning = new Object();
        private void CtimerStart()
        {
            try
            {
                lock (Ctimer_lckThreadRunning)
                {
                    if (Ctimer_ThreadRunning == true)
                    {
                        return;
                    }
                    Ctimer_ThreadRunning = true;
                }
                // A new thread is created on every start. Background mode keeps it from holding
                // the process open at exit.
                Ctimer = new Thread(new ParameterizedThreadStart(cbCtimer_Thread));
                Ctimer.SetApartmentState(ApartmentState.STA);
                Ctimer.IsBackground = true;
                Ctimer.Start();
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Player", "启动线程Ctimer失败！");
                NTrace.LogAppError("Player", e);
            }
        }
        private void CtimerStop()
        {
            try
            {
                lock (Ctimer_lckThreadRunning)
                {
                    if (Ctimer_ThreadRunning == false)
                    {
                        return;
                    }
                }
                // The abort raises ThreadAbortException in cbCtimer_Thread, which breaks its loop
                // so its finally clears the flag. Join waits for that to finish.
                Ctimer.Abort();
                Ctimer.Join();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Player", "停止线程Ctimer失败！");
                NTrace.LogAppError("Player", e);
            }
        }
        /// <summary>
        /// Looks up the process's CommandLine through WMI's Win32_Process. The result is "" when no
        /// row is found or reading the property throws, for example when the value is null.
        /// </summary>
        private string GetCommandLine(int processId)
        {
            var query = new SelectQuery("SELECT * FROM Win32_Process WHERE ProcessID=" + processId);
            string commandLine = "";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (var o in searcher.Get())
                {
                    var item = (ManagementObject)o;
                    try
                    {
                        commandLine = item.Properties["CommandLine"].Value.ToString();
                    }
                    catch
                    {
                    }
                }
            }
            return commandLine;
        }
        /// <summary>
        /// True when any process named like the player has a command line containing
        /// currentArgs.toBuildCmdArgsWithoutSave(), compared case-insensitively. A player for
        /// another file does not count.
        /// </summary>
        private bool HasRunning()
        {
            var key = Path.GetFileNameWithoutExtension(VideoPlayerPath);
            Process[] process;
            process = Process.GetProcessesByName(key);
            foreach (Process p in process)
            {
                try
                {
                    var commandLine = GetCommandLine(p.Id);
                    if (string.IsNullOrEmpty(commandLine))
                    {
                        continue;
                    }
                    if (commandLine.ToLower().Contains(currentArgs.toBuildCmdArgsWithoutSave().ToLower()))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }

            // Repeats the lookup with the extension-bearing file name and the same command-line
            // test.
            var key2 = Path.GetFileName(VideoPlayerPath);
            process = Process.GetProcessesByName(key2);
            foreach (Process p in process)
            {
                try
                {
                    var commandLine = GetCommandLine(p.Id);
                    if (string.IsNullOrEmpty(commandLine))
                    {
                        continue;
                    }
                    if (commandLine.ToLower().Contains(currentArgs.toBuildCmdArgsWithoutSave().ToLower()))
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
        /// Polls once per second. The first check that finds no matching player deletes the cache,
        /// raises PlayCompletd and ends the thread, so an exit is noticed within about a second
        /// plus the WMI query time. Other exceptions are logged and the loop continues.
        /// </summary>
        void cbCtimer_Thread(Object state)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        if (HasRunning())
                        {
                            continue;
                        }
                        System.Windows.Forms.Application.DoEvents();
                        TryDeleteCacheFile();
                        PlayContinue_Thread("cbCtimer_Thread");
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        NTrace.LogAppError("Player", "运行线程Ctimer过程中出错！");
                        NTrace.LogAppError("Player", e);
                    }
                }
            }
            finally
            {
                lock (Ctimer_lckThreadRunning)
                {
                    // Only the current monitor clears the flag. A thread already replaced by a
                    // PlayFile call from its own PlayCompletd handler must not clear the new
                    // monitor's flag.
                    if (Ctimer == Thread.CurrentThread) Ctimer_ThreadRunning = false;
                }
            }
        }
        #endregion
        /// <summary>
        /// Polls MainWindowHandle every 50 ms until it is nonzero, the process is null or has
        /// exited, or 5000 ms are used up. For example, a window that appears after 300 ms is found
        /// on about the seventh poll.
        /// </summary>
        private IntPtr GetVideoHandle()
        {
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
                    Thread.Sleep(500);
                    timeout -= 500;
                    continue;
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
                timeout -= 50;
            }
            return videoHandle;
        }
        /// <summary>
        /// Returns without action for a null or exited process, and ignores any failure of Kill.
        /// </summary>
        private void KillByProcess(Process p)
        {
            try
            {
                if (p == null)
                {
                    return;
                }
                if (p.HasExited)
                {
                    return;
                }
                p.Kill();
            }
            catch
            { }
        }
        /// <summary>
        /// The finally block clears both fields whatever happens, so later handle lookups return
        /// zero at once instead of waiting.
        /// </summary>
        private void KillExe()
        {
            try
            {
                KillByProcess(videoProcess);
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (NotSupportedException)
            {
                return;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                videoProcess = null;
                videoHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Removes the ProgramVideoPosition record and the file pvp_{appID}.vp in the assembly
        /// folder. For appID "A1" that file is pvp_A1.vp.
        /// </summary>
        private void TryDeleteCacheFile()
        {
            try
            {
                if (string.IsNullOrEmpty(appID))
                {
                    return;
                }
                ProgramVideoPosition.Delete(appID);
                var file = Path.Combine(FileHelper.AssemblyFolder, string.Format("pvp_{0}.vp", appID));
                FileHelper.DeleteFile(file);
            }
            catch (Exception e)
            {
                NTrace.LogAppError("Player", e);
            }
        }
        #endregion
    }
}
