/*
 * Shows a prompt box whose message, text colour, OK button and optional countdown are set on each
 * call. The window is hidden rather than closed, so one instance can be shown again and again.
 * Show starts a one-second System.Timers.Timer whose ticks are passed to the UI thread; each tick
 * counts closeSecond down on the OK label and hides the window once it drops below 1. ShowError
 * and ShowWaiting stop that countdown, and HideWindow or the OK button hide the window on demand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Queue
{
    /// <summary>
    /// PromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PromptWindow : Window
    {
        System.Timers.Timer timer;
        /// <summary>
        /// Seconds left before the window hides itself; it may be fractional, since it is only
        /// decremented by 1 and compared with 1.
        /// </summary>
        double closeSecond;

        public PromptWindow()
        {
            InitializeComponent();

            timer = new System.Timers.Timer();
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Interval = 1000;
            // Created stopped; only Show starts the countdown.
            timer.Stop();
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread, so the update is queued to the UI thread,
            // where the controls can be changed.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    closeSecond--;
                    this.txtOK.Text = string.Format("确 定({0})", closeSecond);

                    // Example: second = 3 shows (3), then (2), (1), (0) on successive ticks and
                    // hides on the third tick; second = 2.5 shows 2.5, 1.5, 0.5 and hides on the
                    // second tick.
                    if (closeSecond < 1)
                    {
                        timer.Stop();
                        this.Hide();
                    }
                }
                catch (Exception ex)
                {
                    LogManger.log.Error(ex);
                }
            }));
        }

        public void Show(string msg, double second, bool button)
        {

            try
            {
                this.txtPrompt.Foreground = new SolidColorBrush(Colors.Black);
                this.txtPrompt.Text = msg;
                closeSecond = second;

                // A zero or negative second gives a plain OK label and no countdown, so only the
                // button or HideWindow hides the window.
                if (closeSecond > 0)
                {
                    timer.Start();
                    this.txtOK.Text = string.Format("确 定({0})", closeSecond);
                }
                else
                {
                    timer.Stop();
                    this.txtOK.Text = "确 定";
                }

                // With button false and no countdown, nothing inside this window can hide it; a
                // HideWindow call from elsewhere is needed.
                if (!button)
                {
                    this.btnOK.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.btnOK.Visibility = Visibility.Visible;
                }

                // Shown modally here, unlike ShowWaiting.
                this.ShowDialog();
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
            }
        }

        public void ShowError(string msg)
        {
            try
            {
                this.txtPrompt.Foreground = new SolidColorBrush(Colors.Red);
                this.txtPrompt.Text = msg;
                // Error prompts never count down and always show the OK button.
                timer.Stop();

                this.btnOK.Visibility = Visibility.Visible;

                this.ShowDialog();
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
            }
        }

        public void ShowWaiting(string msg)
        {
            try
            {
                this.txtPrompt.Foreground = new SolidColorBrush(Colors.Black);
                this.txtPrompt.Text = msg;
                timer.Stop();

                this.btnOK.Visibility = Visibility.Hidden;

                // Modeless, so the caller carries on and must call HideWindow to remove the
                // message.
                this.Show();
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
            }
        }

        public void HideWindow()
        {
            // The countdown is stopped first so later ticks stop decrementing a prompt that is
            // already hidden.
            timer.Stop();
            this.Hide();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.HideWindow();
        }
    }
}
