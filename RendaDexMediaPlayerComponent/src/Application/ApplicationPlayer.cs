/*
 * Runs external Windows programs as one playlist element. Prepare binds the element data and takes
 * a pooled window host for the element id, reusing it or registering a new one, then gives it the
 * element's rectangle. When "update" is set, Prepare also starts a background thread that waits
 * for a daily time. On first play, Play launches the current item unless a data source or a
 * pending resource update defers it; in that case OnFinished launches it later. With more than one
 * item, a DispatcherTimer advances index after each item's length and asks the element to complete
 * each time the list wraps to zero.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls.Application;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
namespace RendaDex.Media.PlayerComponent.Application
{

    [Description("application")]
    public class ApplicationPlayer : BaseElementView, IonFinishListener<string>
    {
        /// <summary>
        /// Taken from the element in Prepare; Play uses it to attach this instance as an observer
        /// of the data source.
        /// </summary>
        private IDataProvider dataProvider;
        /// <summary>
        /// Rotation timer. PlayApplication disables it first and re-arms it only when there is more
        /// than one item.
        /// </summary>
        DispatcherTimer timer;

        /// <summary>
        /// Background thread running Update. It is replaced on each Prepare.
        /// </summary>
        Thread thUpdate;

        private string dataSourcePath = "";
        /// <summary>
        /// Position in data.Items of the item being shown. It starts at 0, and only timer_Tick
        /// moves it.
        /// </summary>
        int index;
        ElementData data;
        string mFilePrefix;

        /// <summary>
        /// Host fetched from ApplicationPool, so every ApplicationPlayer with the same id works on
        /// the same object.
        /// </summary>
        IApplication CurrentApp;

        public ApplicationPlayer()
        {
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
        }

        public override void Prepare()
        {
            data = element.ElementData;
            dataProvider = element.DataProvider;
            // The earlier waiting thread is aborted before a new one starts, so repeated Prepare
            // calls do not leave several threads that each send "updateresource".
            if (thUpdate != null)
            {
                try
                {
                    thUpdate.Abort();
                }
                catch (ThreadAbortException)
                {
                }
            }
            bool isUpdate = false;
            // TryParse leaves isUpdate false when the value is missing or is not a boolean string.
            bool.TryParse(data["update"], out isUpdate);
            if (isUpdate)
            {
                thUpdate = new Thread(Update);
                thUpdate.IsBackground = true;
                // The "updateTime" value is passed as the thread argument and parsed as
                // "hours:minutes".
                thUpdate.Start(data["updateTime"]);
            }

            string key = data["id"];
            IApplication managedApplication = ApplicationPool.Get(key);
            // On a pool miss, SingletonApp.Instance is registered under the id, so later Prepare
            // calls with the same id get it back from the pool.
            if (managedApplication == null)
            {
                managedApplication = SingletonApp.Instance;
                ApplicationPool.Register(key, managedApplication);
            }
            CurrentApp = managedApplication;
            CurrentApp.RectWindow = new System.Drawing.Rectangle(element.x, element.y, element.width, element.height);


            mFilePrefix = element.DataProvider.FilePrefix;

            base.Prepare();
        }

        /// <summary>
        /// Polls the clock until the time of day given as "HH:mm" is reached, then sends one
        /// resource update. For example, "02:30" gives updateSeconds 9000.
        /// </summary>
        private void Update(object updateTime)
        {
            bool waiting = false;
            int daySeconds = 86400; //1天
            string timeString = updateTime as string;
            string[] parts = timeString.Split(':');
            int time_hour = 0;
            int time_minute = 0;
            int updateSeconds = 0;

            // With fewer than two parts the loop never runs and nothing is sent.
            if (parts.Length > 1)
            {
                int.TryParse(parts[0], out time_hour);
                int.TryParse(parts[1], out time_minute);
                updateSeconds = time_hour * 3600 + time_minute * 60;
                waiting = true;
            }
            bool canupdate = false;
            while (waiting)
            {
                DateTime now = DateTime.Now;

                int nowSeconds = now.Hour * 3600 + now.Minute * 60 + now.Second;
                // This fires only 1 to 4 seconds after the target, because the comparison is
                // strict. At 02:30:01 nowSeconds is 9001, so it fires.
                if (nowSeconds > updateSeconds && nowSeconds - updateSeconds < 5)
                {
                    canupdate = true;
                    waiting = false;
                }
                else if ((updateSeconds + daySeconds - nowSeconds) % daySeconds > 60)
                {
                    Thread.Sleep(60 * 1000);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
            if (canupdate)
            {
                // Sent once, after which the thread ends; the next run needs another Prepare.
                element.DataProvider.SendData("updateresource", true);
            }
        }

        public override void Play()
        {
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // An empty list is reported as complete through the dispatcher, after Play has
                // returned.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }

            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == PlayState.PAUSED)
            {
                timer.Start();
            }
            else if (CurrentState == PlayState.STOPED)
            {
                timer.Start();
                // Reshows the windows that Stop hid, keeping the current index.
                CurrentApp.ShowWindows();
            }
            else
            {
                string dataSource = data["dataSource"];
                bool play = true;
                if (!string.IsNullOrWhiteSpace(dataSource))
                {
                    // Playback waits for the observer callback OnFinished, which calls
                    // PlayApplication.
                    dataProvider.AttachObserver("datasource", "addlistener", dataSource, this);
                    play = false;
                }
                bool isAutoUpdate = false;
                bool.TryParse(data["autoUpdate"], out isAutoUpdate);
                // When auto update is on and the provider's "updateresource" flag is false, false
                // is sent and playback is deferred.
                if (isAutoUpdate && !(bool)element.DataProvider.GetData("updateresource"))
                {
                    element.DataProvider.SendData("updateresource", false);
                    play = false;
                }
                if (play)
                {
                    PlayApplication();
                }
            }
        }

        /// <summary>
        /// Advances to the next item, wrapping to 0. For example, with 3 items, index 2 becomes 0
        /// and OnComplate is asked. If it returns true, item 0 is not relaunched on this tick.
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
            // Ticks stop while an item is launched; the timer is re-armed only when there is more
            // than one item.
            timer.IsEnabled = false;

            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                return;
            }
            ItemData item = data.Items[index];
            string path = item["src"];
            // Only paths ending in ".exe" are launched, and the match is case-sensitive. Any other
            // item completes the element at once.
            if (path.EndsWith(".exe"))//windows
            {
                // The prefix is joined to the path with slashes turned to backslashes, so
                // "apps/x.exe" becomes prefix + "apps\x.exe".
                string appUrl = mFilePrefix + path.Replace('/', '\\');
                int length = 5;
                // Item length in seconds. It falls back to 5 when "len" is missing or not a
                // number.
                if (!int.TryParse(item["len"], out length)) length = 5;

                CurrentApp.ShowWindows(appUrl);
                CurrentApp.MoveWindows();
                if (data.Items.Count > 1)
                {
                    timer.Interval = TimeSpan.FromSeconds(length);
                    timer.Start();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    element.EmptyComplate();
                }));
            }
        }

        public override void Pause()
        {
            base.Pause();

            timer.Stop();
        }

        public override void Stop()
        {
            base.Stop();

            timer.Stop();
            // Hides both this element and the external windows but keeps index, so a later Play in
            // the STOPED state resumes from the same item.
            this.Visibility = Visibility.Hidden;
            CurrentApp.HideWindows();
        }

        public override void Release()
        {
            base.Release();

            Stop();
        }

        public void OnFinished(string e)
        {
            // Observer callback: stores the received path and launches the current item.
            this.dataSourcePath = e;
            PlayApplication();
        }


        /// <summary>
        /// Errors from the observed data source are ignored.
        /// </summary>
        public void OnError()
        {
        }
    }
}
