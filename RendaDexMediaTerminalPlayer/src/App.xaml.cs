/*
 * Sets up logging and exception capture when the WPF application starts. It registers file trace
 * listeners under AppName, logs a start message, and hooks the WPF dispatcher and Windows Forms
 * thread exception events so UI-thread exceptions are written through the log property. A
 * background task clears the log folder five seconds later.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using RendaDex.Media.Constant;
using System.Windows.Threading;

namespace RendaDex.Media.Terminal.Player
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Used as the log name here and by LocalServer's trace calls; because it is a writable
        /// static field, changing it changes the logger that the log property returns.
        /// </summary>
        public static string AppName = "Player";

        /// <summary>
        /// 获取日志模块
        /// </summary>
        public static Logger log
        {
            get
            {
                // A null or empty name falls back to a logger named after this class.
                if(string.IsNullOrEmpty(AppName))
                {
                    return LogManager.GetCurrentClassLogger();
                }
                return LogManager.GetLogger(AppName);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The delay and the deletion run on a pool thread, so startup is not held up by
            // either.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(5000);
                FileHelper.DeleteLogFolder();
            });

            NTrace.AddFileListeners(AppName);
            NTrace.LogAppMessage(AppName, "Player启动");
            // Application.Current is this instance here, so this line and the next attach two
            // handlers to the same event; neither sets e.Handled, so WPF's default handling still
            // follows the logging.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            this.Dispatcher.UnhandledException += App_DispatcherUnhandledException;

            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            base.OnStartup(e);
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            log.Error(e.Exception);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                log.Error(e.Exception);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if(e.Exception != null)
            {
                log.Error(e.Exception);
            }
        }
    }
}
