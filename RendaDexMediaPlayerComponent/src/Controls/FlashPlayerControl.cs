/*
 * Runs Flash content in a separate FlashPlayer.exe process from the application folder, passing
 * its url, size, position and transparency as arguments. Play starts the process together with a
 * timer set to Length seconds, and each tick of that timer raises PlayOverEvent. Pause stops the
 * timer and posts a message to the player window, and a later Play posts another message to that
 * same window instead of restarting the process. The window handle is cached in flashHandle and
 * looked up again only while it is zero. The timer tick only raises the event and leaves the
 * process running, so Release or ChangePlayURL ends it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Win32.API;

namespace RendaDex.Media.PlayerComponent.Controls
{
    public class FlashPlayerControl
    {
        IntPtr flashHandle = IntPtr.Zero;

        Process currentProcess;

        bool isPause = false;

        DispatcherTimer timer;

        DispatcherTimer handleTimer;

        /// <summary>
        /// Retry limit shared by every handle lookup loop and by SetParent, so each loop makes at
        /// most five attempts.
        /// </summary>
        const int HANDLE_ERROR_COUNT = 5;

        public event PlayOverEventHandler PlayOverEvent;

        public Size Size { get; set; }

        public string Url { get; set; }

        public Point Location { get; set; }

        public bool IsTrans { get; set; }

        public int Length { get; set; }

        public FlashPlayerControl()
        {
            handleTimer = new DispatcherTimer();
            handleTimer.Tick += GetHandle;
            timer = new DispatcherTimer();
            timer.Tick += PlayOver;
        }

        /// <summary>
        /// Polls GetFlashHandle every 200 ms on the dispatcher thread and returns only once a
        /// nonzero handle is cached.
        /// </summary>
        private void GetHandle(object sender, EventArgs e)
        {
            while (flashHandle == IntPtr.Zero)
            {
                GetFlashHandle();
                Thread.Sleep(200);
            }
        }

        private void PlayOver(object sender, EventArgs e)
        {
            SendOverEvent();
        }

        /// <summary>
        /// 进程播放结束
        /// </summary>
        private void SendOverEvent()
        {
            if (PlayOverEvent != null)
            {
                PlayOverEvent(false);
            }
        }

        /// <summary>
        /// Returns the cached handle when it is set; otherwise it reads the process main window
        /// handle up to five times, 20 ms apart, because a newly started process may not have a
        /// window yet. With no live process the cache is cleared, so callers get zero rather than
        /// the handle of an exited process.
        /// </summary>
        public IntPtr GetFlashHandle()
        {
            if (currentProcess != null && !currentProcess.HasExited)
            {
                int attempts = 0;
                while (flashHandle == IntPtr.Zero && attempts < HANDLE_ERROR_COUNT)
                {
                    attempts++;
                    flashHandle = currentProcess.MainWindowHandle;
                    Thread.Sleep(20);
                }
            }
            else
            {
                flashHandle = IntPtr.Zero;
            }
            return flashHandle;
        }

        /// <summary>
        /// 设置SWF嵌入其他窗体的句柄
        /// </summary>
        /// <param name="mainHandle"></param>
        public void SetParent(IntPtr mainHandle)
        {
            // Embeds the player window in mainHandle, repeating User32.SetParent up to five times
            // 200 ms apart while it returns zero, then gives up without reporting anything.
            IntPtr flashWindow = GetFlashHandle();
            IntPtr result = IntPtr.Zero;
            int attempts = 0;
            while (result == IntPtr.Zero && attempts < HANDLE_ERROR_COUNT)
            {
                attempts++;
                result = User32.SetParent(flashWindow, mainHandle);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// 创建播放进程
        /// </summary>
        private void CreateProcess()
        {
            // Nothing is started unless Size has a positive width and height and Url is not blank,
            // and in that case any running process is left untouched.
            bool isCreate = true;
            Size size = Size;
            if (size.Width <= 0 || size.Height <= 0)
            {
                isCreate = false;
            }
            Point location = Location;
            if (string.IsNullOrWhiteSpace(Url))
            {
                isCreate = false;
            }

            if (isCreate)
            {
                //就算此进程存在，先关掉
                KillExe();

                string isTrans = IsTrans ? "1" : "0";
                string exeFileName = AppDomain.CurrentDomain.BaseDirectory + @"\FlashPlayer.exe";
                
                // Example: Url a.swf, Size 800x600, Location 10,20 and IsTrans true give the
                // arguments url="a.swf" size=800,600 location=10,20 isTran=1.
                string arguments = string.Format("url=\"{0}\" size={1},{2} location={3},{4} isTran={5}", Url, size.Width, size.Height, location.X, location.Y, isTrans);
                currentProcess = new Process();
                currentProcess.StartInfo.FileName = exeFileName;
                currentProcess.StartInfo.Arguments = arguments;
                NTrace.LogAppMessage("Player", "arguments=>{0}", arguments);
                if (File.Exists(exeFileName))
                {
                    currentProcess.StartInfo.WorkingDirectory = new FileInfo(exeFileName).DirectoryName;
                }
                currentProcess.Start();
                // The handle is reset so that lookups cannot return the old process window, then
                // read up to five times 200 ms apart while the new window appears.
                flashHandle = IntPtr.Zero;
                int attempts = 0;
                flashHandle = IntPtr.Zero;
                while (flashHandle == IntPtr.Zero && attempts < HANDLE_ERROR_COUNT)
                {
                    attempts++;
                    flashHandle = currentProcess.MainWindowHandle;
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// 切换播放源
        /// </summary>
        /// <param name="url"></param>
        public void ChangePlayURL(string url, int length)
        {
            Url = url;
            Length = length;
            Release();
            Play();
        }

        public void Play()
        {
            timer.IsEnabled = false;
            // A zero Length means there is nothing to show, so the over event fires at once and no
            // process or timer starts.
            if (Length == 0)
            {
                SendOverEvent();
                return;
            }
            // Resumes the existing process only after Pause and only while it still runs;
            // otherwise a fresh process is created and the timer interval is set.
            if (isPause && currentProcess != null && !currentProcess.HasExited)
            {
                 User32.PostMessage(GetFlashHandle(), 101, (IntPtr)2, (IntPtr)0);
            }
            else
            {
                CreateProcess();
                timer.Interval=TimeSpan.FromSeconds(Length);
            }
            isPause = false;
            // Enabling the timer starts a fresh count, so after a resume the full Length elapses
            // again. The timer then repeats every Length seconds until Pause, Release or another
            // Play disables it.
            timer.IsEnabled = true;
        }

        public void Pause()
        {
            // Marks the pause so the next Play resumes instead of recreating the process, and
            // stops the timer so no over event fires while paused.
            isPause = true;
            timer.IsEnabled = false;
            if (currentProcess != null && !currentProcess.HasExited)
            {
                User32.PostMessage(GetFlashHandle(), 101, (IntPtr)1, (IntPtr)0);
            }
        }

        public void Release()
        {
            // Stops the timer before killing the process so no over event fires afterwards.
            // isPause is left as it is, but Play still creates a new process because none is
            // running.
            timer.Stop();
            KillExe();
        }

        private void KillExe()
        {
            if (currentProcess != null)
            {
                if (!currentProcess.HasExited)
                {
                    currentProcess.Kill();
                }
                currentProcess = null;
            }
        }

        public bool IsPlaying()
        {
            // True whenever a process exists and has not exited, which includes the paused state.
            bool playing = true;
            if (currentProcess == null || currentProcess.HasExited)
            {
                playing = false;
            }
            return playing;
        }
    }
}
