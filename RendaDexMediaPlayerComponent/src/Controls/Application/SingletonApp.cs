/*
 * Launches an outside program and keeps one process-wide object in charge of its top-level window,
 * so the window can be docked into a host, placed, shown, hidden or closed. ShowWindows(path)
 * starts the program and polls until the program shows a main window or about five seconds have
 * passed. Only then does it replace (and kill) any earlier launched process and store the handle
 * (zero while the program shows no window) in mainHandle. SetParent,
 * MoveWindows, ShowWindows() and HideWindows all act on that stored handle and do nothing while it
 * is zero, so a program has to be launched before they have any effect. CloseWindows kills the
 * tracked process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.Win32.API;

namespace RendaDex.Media.PlayerComponent.Controls.Application
{
    public class SingletonApp : IApplication
    {
        /// <summary>
        /// Lazily created shared instance, guarded by sigletonSemaphore in Instance.
        /// </summary>
        private static SingletonApp instance;
        /// <summary>
        /// Process whose window is currently docked; it is replaced only once a newly started
        /// process has shown a window or has run for about five seconds without one.
        /// </summary>
        private Process currentProcess;

        private IntPtr mainHandle;

        /// <summary>
        /// Attempt limit shared by SetParent and GetMainHandle, each waiting 200 ms between
        /// attempts.
        /// </summary>
        private const int HANDLE_ERROR_COUNT = 5;

        /// <summary>
        /// A semaphore with one slot, used as a lock around first creation of the instance.
        /// </summary>
        private static Semaphore sigletonSemaphore = new Semaphore(1, 1);
        private string currentPath;

        private SingletonApp()
        {
        }

        public static SingletonApp Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the semaphore once the instance
                // exists, and the inner test stops two threads that both passed the outer test
                // from creating two objects.
                if (instance == null)
                {
                    var isLocked = false;
                    try
                    {
                        sigletonSemaphore.WaitOne();
                        isLocked = true;
                        if (instance == null)
                        {
                            instance = new SingletonApp();
                        }
                    }
                    finally
                    {
                        // Release only when WaitOne returned, so a failed wait does not release a
                        // slot that was never taken.
                        if (isLocked)
                        {
                            sigletonSemaphore.Release();
                        }
                    }
                }
                return instance;
            }
        }

        public IntPtr MainHandle
        {
            get
            {
                return this.mainHandle;
            }
        }

        public Rectangle RectWindow { get; set; }

        public void ShowWindows()
        {
            if (mainHandle != IntPtr.Zero)
            {
                User32.ShowWindow(mainHandle, 1);
            }
        }

        public void ShowWindows(string path)
        {
            ShowWindows(path, "");
        }

        /// <summary>
        /// Returns silently if the path is blank or the file does not exist, and leaves the current
        /// process and handle untouched.
        /// </summary>
        public void ShowWindows(string path, string parameter)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;

            currentPath = path;

            var process = new Process();
            // Only an exactly empty parameter takes the no-arguments branch; both branches set the
            // working directory to the executable's folder.
            if (parameter == "")
            {
                process.StartInfo.FileName = path;
                //获取启动程序所在文件夹
                process.StartInfo.WorkingDirectory = new FileInfo(path).DirectoryName;
            }
            else
            {
                process.StartInfo = new ProcessStartInfo(path, parameter);
                //获取启动程序所在文件夹
                process.StartInfo.WorkingDirectory = new FileInfo(path).DirectoryName;
            }

            process.Start();

            var timeWatcher = new Stopwatch();
            timeWatcher.Start();

            // Checks about once a second, roughly five checks. If no window appears once more than
            // 5000 ms have passed, the program is taken over all the same, so that it stays
            // tracked and CloseWindows or the next launch can end it.
            while (!process.HasExited)
            {
                Thread.Sleep(1000);
                // Reading MainWindowHandle can throw while the process is starting; the error is
                // logged and polling continues.
                try
                {
                    if (timeWatcher.ElapsedMilliseconds > 5000 || process.MainWindowHandle != IntPtr.Zero)
                    {
                        // The earlier program is killed only after the new one has a window or is
                        // still running after 5000 ms, so a launch that exits at once never takes
                        // down the window already on screen.
                        if ((currentProcess != null) &&(!currentProcess.HasExited))
                        {
                            currentProcess.Kill();
                        }
                        this.currentProcess = process;
                        // Must come after currentProcess is assigned, because GetMainHandle reads
                        // the handle from currentProcess.
                        mainHandle = GetMainHandle();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LogManger.log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Needs RectWindow to be set first; a default Rectangle places the window at 0,0 with zero
        /// size.
        /// </summary>
        public void MoveWindows()
        {
            if (mainHandle == IntPtr.Zero)
            {
                return;
            }

            // Reads the window's style value at index -16, clears the bits in the two masks and
            // writes the result back before the window is placed.
            long oldstyle = User32.GetWindowLong(mainHandle, -16);
            oldstyle &= 0xFF3FFFFFL;
            oldstyle &= 0xFFFBFFFFL;
            User32.SetWindowLong(mainHandle, -16, oldstyle);

            //位置必须加这个参数，否则会弹出
            User32.SetWindowPos(mainHandle, WindowPosition.HWND_TOPMOST, RectWindow.X, RectWindow.Y, RectWindow.Width, RectWindow.Height, 0x0040);
        }

        public void HideWindows()
        {
            if (mainHandle != IntPtr.Zero)
            {
                User32.ShowWindow(mainHandle, 0);
            }
        }

        /// <summary>
        /// Reparenting is tried up to HANDLE_ERROR_COUNT times. Each attempt, successful or not, is
        /// followed by a 200 ms sleep, so the call blocks for about 0.2 to 1 second.
        /// </summary>
        public void SetParent(IntPtr fatherHandle)
        {
            if (mainHandle == System.IntPtr.Zero)
            {
                return;
            }

            IntPtr result = System.IntPtr.Zero;
            int attempts = 0;
            while (result == System.IntPtr.Zero && attempts < HANDLE_ERROR_COUNT)
            {
                attempts++;
                result = User32.SetParent(mainHandle, fatherHandle);
                System.Threading.Thread.Sleep(200);
            }


            // The message is posted only when SetParent returned a non-zero handle, meaning
            // reparenting succeeded.
            if (result != System.IntPtr.Zero)
            {
                User32.PostMessage(mainHandle, 0x0065, (IntPtr)(1), fatherHandle);
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero when no process is tracked, when it has exited, or when five reads
        /// 200 ms apart all return no window, a wait of about one second.
        /// </summary>
        public IntPtr GetMainHandle()
        {
            IntPtr result = IntPtr.Zero;
            if ((currentProcess != null) && (!currentProcess.HasExited))
            {
                int attempts = 0;
                while (result == System.IntPtr.Zero && attempts < HANDLE_ERROR_COUNT)
                {
                    attempts++;
#pragma warning disable CS0219 // Variable is assigned but its value is never used
                    int h = currentProcess.HandleCount;
#pragma warning restore CS0219 // Variable is assigned but its value is never used
                    result = currentProcess.MainWindowHandle;
                    if (result == System.IntPtr.Zero)
                        System.Threading.Thread.Sleep(200);
                }
            }
            else
            {
                result = IntPtr.Zero;
            }
            return result;
        }

        /// <summary>
        /// Does nothing when the process has already exited; in that case currentProcess stays set.
        /// </summary>
        public void CloseWindows()
        {
            if ((currentProcess != null) && (!currentProcess.HasExited))
            {
                currentProcess.Kill();
                currentProcess = null;
            }
        }
    }
}
