/*
 * Plays one advertisement list inside an area of the player layout: pictures in an Image child,
 * videos through a native player placed over the window, and Flash through a hosted control.
 * Prepare registers with the data provider, which then hands the list to OnFinished. Play starts a
 * one-second timer whose tick asks AdProgramHelper.GetSuitable for the best ad and switches
 * content when the choice changes. A second timer fires after each ad's length and calls PlayNext,
 * which raises the ad's play count. That count drives both the next selection and the area's
 * completion check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.AdData;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.VideoAudio;
using QueueMode;

namespace RendaDex.Media.PlayerComponent.Advertisement
{
    [Description("adarea")]				//表示播放器配置xml中相关元素播放区域的名称
    public class AdElementPlayer : BaseElementView, IonFinishListener<AdListSendModel>, IStatusable	//广告播放区域类型
    {
        //节目数据获取对象
        private IDataProvider dataProvider;
        #region 任务定时执行相关对象

        //播放广告任务定时对象
        private DispatcherTimer adTaskTimer;
        //广告切换定时对象
        private DispatcherTimer switcherTimer;
        #endregion

        /// <summary>
        /// 视频文件为零。
        /// </summary>
        private bool IsMediaLenZero = false;

        //定义当前控件句柄
        IntPtr currentHandler = IntPtr.Zero;
        /// <summary>
        /// Lazily reads the native handle of the HwndSource hosting this control and caches it for
        /// later reads. PresentationSource.FromVisual gives null until the control sits in a shown
        /// window, so this must only be read after that point. The video branch reads it when it
        /// creates the native player.
        /// </summary>
        public IntPtr CurrentHandler
        {
            get
            {
                if (currentHandler == IntPtr.Zero)
                {
                    currentHandler = (PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource).Handle;
                }
                return currentHandler;
            }
        }
        /// <summary>
        /// 防止执行完一个广告然后去播放下一个；
        /// </summary>
        bool StopRequested = false;

        //图片控件
        Image image;
        /// <summary>
        /// Holds "ad_picture", "ad_video", "ad_flash" or is empty. Play, Pause and Stop switch on
        /// it to resume, pause or stop whichever medium started last.
        /// </summary>
        private string adType = "";
        //图片控件 播放完成次数
        private int ComplateTimes = 1;
        /// <summary>
        /// Filled from the element data keys "adListId" and "adListName" in Prepare. Play treats
        /// either one being empty as an empty area.
        /// </summary>
        private string idString;
        private string adName = "";
        /// <summary>
        /// flash播放区域
        /// </summary>
        private FlashPlayerControl2 flashControl;
        /// <summary>
        /// 视频播放器
        /// </summary>
        private NYMediaPlayer mp = null;
        /// <summary>
        /// Built on the first video ad. Later video ads reuse it and only overwrite position, size,
        /// id, volume, mute and file.
        /// </summary>
        private VideoPlayerArgs mpArgs = null;
        /// <summary>
        /// VideoElement容器 用于计算坐标
        /// </summary>
        private Window hostWindow = null;
        /// <summary>
        /// 视频播放区域的坐标
        /// </summary>
        private Point PlayerPoint;
        /// <summary>
        /// 当前播放状态
        /// </summary>
        private ElementStatus CurrentStatus;
        /// <summary>
        /// 当前播放的广告编号
        /// </summary>
        private string CurrentPlayItem;
        /// <summary>
        /// 当前广告
        /// </summary>
        private AdSendModel currentAdModel;

        /// <summary>
        /// Finds the window hosting this control and stores the video position in PlayerPoint. Once
        /// a window is cached, it only recomputes the point. Otherwise it keeps trying
        /// Window.GetWindow. If that throws, it pumps WinForms messages and waits a second. If it
        /// still has no window, it scans the application's windows for one whose type full name
        /// matches the main player window. Example: window Left 100, Margin.Left 0, Canvas.Left 50
        /// gives X 150.
        /// </summary>
        private Window tryGetWindows(ref Point pf)
        {
            if (null != hostWindow)
            {
                // These checks only write a log line; the point is still computed right after.
                if (double.IsNaN(hostWindow.Margin.Top) || double.IsNaN(hostWindow.Margin.Left)
                    || double.IsNaN(hostWindow.Left) || double.IsNaN(hostWindow.Top)
                    || Canvas.LeftProperty == null || Canvas.TopProperty == null)
                {
                    NTrace.LogAppMessage("Player", "windows的区域未获取到");
                }
                // The attached Canvas properties are read as objects and parsed from their string
                // form, so they must hold numeric values.
                PlayerPoint = new Point(hostWindow.Left + hostWindow.Margin.Left + double.Parse(GetValue(Canvas.LeftProperty).ToString()),
                    hostWindow.Top + hostWindow.Margin.Top + double.Parse(GetValue(Canvas.TopProperty).ToString()));
                NTrace.LogAppMessage("Player", $"PlayFile===>3-1====>{PlayerPoint.X},{PlayerPoint.Y}");
                return hostWindow;
            }
            // Repeats until a host window has been found.
            while (true)
            {
                try
                {
                    if (null == hostWindow)
                    {
                        hostWindow = Window.GetWindow(this);
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(1000);
                }
                if (null != hostWindow)
                {
                    break;
                }
                if (null != System.Windows.Application.Current)
                {
                    foreach (System.Windows.Window win in System.Windows.Application.Current.Windows)
                    {
                        NTrace.LogAppMessage("Player", $"1tryGetWindows=>{win.GetType().Namespace}");
                        NTrace.LogAppMessage("Player", $"2tryGetWindows=>{win.Name}");
                        NTrace.LogAppMessage("Player", $"3tryGetWindows=>{win.GetType().ToString()}");
                        // The type name is compared ignoring case.
                        if (win.GetType().FullName.ToLower().Equals("RendaDex.Media.Terminal.Player.MainWindow".ToLower()))
                        {
                            hostWindow = win;
                            break;
                        }
                    }
                }
            }

            if (double.IsNaN(hostWindow.Margin.Top) || double.IsNaN(hostWindow.Margin.Left)
                || double.IsNaN(hostWindow.Left) || double.IsNaN(hostWindow.Top)
                || Canvas.LeftProperty == null || Canvas.TopProperty == null)
            {
                NTrace.LogAppMessage("Player", "windows的区域未获取到");
            }
            PlayerPoint = new Point(hostWindow.Left + hostWindow.Margin.Left + double.Parse(GetValue(Canvas.LeftProperty).ToString()),
                hostWindow.Top + hostWindow.Margin.Top + double.Parse(GetValue(Canvas.TopProperty).ToString()));
            NTrace.LogAppMessage("Player", $"PlayFile===>3-1====>{PlayerPoint.X},{PlayerPoint.Y}");
            return hostWindow;
        }
        /// <summary>
        /// The Flash control is created once and reused for every Flash ad. Its play-over event is
        /// wired here, so each natural end goes to flash_PlayCompletd.
        /// </summary>
        public AdElementPlayer()
        {
            flashControl = new FlashPlayerControl2();
            flashControl.PlayOverEvent += new PlayOverEventHandler(flash_PlayCompletd);
            image = new Image();
        }
        /// <summary>
        /// Raises the play count of the ad now shown; when AddTimes returns false, the count is
        /// reset with ClearTimes. It starts nothing itself. The next one-second tick re-runs the
        /// selection, and an untimed ad with a higher count loses to one played fewer times.
        /// </summary>
        public void PlayNext(bool isError)
        {
            if (null != currentAdModel)
            {
                // Locks the same object that the clearing step in AdProgramTask_Run locks.
                lock (currentAdModel)
                {
                    if (!currentAdModel.AddTimes())
                    {
                        currentAdModel.ClearTimes();
                    }
                }
            }
        }
        /// <summary>
        /// Every other member reads ElementData and DataProvider from this element, so it must be
        /// set before Prepare.
        /// </summary>
        public override void SetElement(Element element)
        {
            this.element = element;
        }

        /// <summary>
        /// 广告列表
        /// </summary>
        private List<AdSendModel> advertisementModels;
        /// <summary>
        /// Creates both timers. switcherTimer gets no interval here; each ad sets its own. It then
        /// registers this object with the data provider under the list id using "addlistener". The
        /// provider answers through OnFinished or OnError, and Release undoes the registration with
        /// "removelistener".
        /// </summary>
        public override void Prepare()
        {
            dataProvider = element.DataProvider;

            idString = element.ElementData["adListId"];
            adName = element.ElementData["adListName"];
            switcherTimer = new DispatcherTimer();
            switcherTimer.Tick += new EventHandler(timer_Tick);
            //任务执行定时设置
            adTaskTimer = new DispatcherTimer();
            adTaskTimer.Tick += new EventHandler(AdProgramTask_Run);
            adTaskTimer.Interval = TimeSpan.FromSeconds(1);
            //广告数据的获取缓存
            dataProvider.GetData("advertisement", this, idString, "addlistener");
        }

        /// <summary>
        /// An empty list id or name ends the area at once through EmptyComplate. A paused area
        /// resumes in place, while any other state starts the one-second task timer, whose first
        /// tick chooses and shows an ad.
        /// </summary>
        public override void Play()
        {
            if (string.IsNullOrEmpty(idString) || string.IsNullOrEmpty(adName))
            {
                element.EmptyComplate();
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            //恢复播放
            if (CurrentState == PlayState.PAUSED)
            {
                if (adTaskTimer != null) adTaskTimer.IsEnabled = true;
                if (currentAdModel != null && currentAdModel.Length > 0)
                {
                    // The switch timer is restarted with the ad's full length, so after a resume
                    // the ad runs its whole length again before PlayNext is called.
                    switcherTimer.Interval = TimeSpan.FromSeconds(currentAdModel.Length);
                    switcherTimer.Start();
                }
                switch (adType)
                {
                    // A picture needs no resume call; it stays on screen.
                    case "ad_picture":
                        break;
                    case "ad_video":
                        mp.Play(null);
                        break;
                    case "ad_flash":
                        flashControl.Play();
                        break;
                }
            }
            else
            {
                // Cleared here so that ticks after an earlier Stop are processed again.
                StopRequested = false;
                //启动广告任务
                adTaskTimer.Start();
            }
            Visibility = System.Windows.Visibility.Visible;
            CurrentState = PlayState.PLAYING;
        }
        /// <summary>
        /// Acts only while playing. Disabling the timers keeps their intervals, so Play can
        /// re-enable them on resume.
        /// </summary>
        public override void Pause()
        {
            //暂停播放
            if (CurrentState == PlayState.PLAYING)
            {
                switch (adType)
                {
                    case "ad_picture":
                        break;
                    case "ad_video":
                        mp.Pause();
                        break;
                    case "ad_flash":
                        flashControl.Pause();
                        break;
                }
                switcherTimer.IsEnabled = false;
                //暂停任务执行
                if (adTaskTimer != null) adTaskTimer.IsEnabled = false;
                CurrentState = PlayState.PAUSED;
            }
        }
        /// <summary>
        /// The media, timers and children are touched only from PLAYING or PAUSED; from any other
        /// state only the status reset runs.
        /// </summary>
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            //停止的时候要进行下面的操作
            if (CurrentState == PlayState.PAUSED || CurrentState == PlayState.PLAYING)
            {
                switch (adType)
                {
                    case "ad_picture":
                        image = null;
                        break;
                    case "ad_video":
                        mp.Stop();
                        break;
                    case "ad_flash":
                        flashControl.Stop();
                        break;
                }
                if (switcherTimer != null)
                    switcherTimer.Stop();
                //停止广告任务执行
                AdProgramTask_Stop();
                if (adTaskTimer != null) adTaskTimer.Stop();
                // Cleared so that, after the next start, CompareElement reports any chosen ad as
                // new and it gets switched in.
                currentAdModel = null;
                Children.Clear();
                Visibility = System.Windows.Visibility.Hidden;
                CurrentState = PlayState.STOPED;

            }
        }
        /// <summary>
        /// Releases the native video player, hides the area, unregisters from the data provider and
        /// then runs the base release. Any exception along the way is swallowed, so later steps are
        /// skipped silently when an earlier one throws.
        /// </summary>
        public override void Release()
        {
            try
            {
                if (mp != null) mp.Relase();
                Visibility = System.Windows.Visibility.Hidden;
                dataProvider.GetData("advertisement", this, idString, "removelistener");

                base.Release();
            }
            catch
            {
            }
        }
        /// <summary>
        /// 是否是置顶广告
        /// </summary>
        /// <returns></returns>
        public override bool TopMost()
        {
            // Gives true only when the "topmost" value parses as a bool text equal to true, in any
            // casing; any other text gives false.
            bool result = false;
            bool.TryParse(element.ElementData["topmost"], out result);
            return result;
        }
        #region IonFinishListener<AdListSendModel> Members
        /// <summary>
        /// Callback from the data provider with the ad list. A null or empty list ends the area
        /// through EmptyComplate, which is posted to the dispatcher rather than called directly.
        /// </summary>
        public void OnFinished(AdListSendModel model)
        {
            if (model == null || model.Items == null || model.Items.Count == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();

                }));
                return;
            }
            if (model != null)
            {
                // A new status object is built on each call, so entries from an earlier list do
                // not carry over.
                CurrentStatus = new ElementStatus();
                CurrentStatus.ID = element.ElementData["id"];
                CurrentStatus.Typename = element.ElementData["type"];
                // The run loop reads this list on its next tick, so a new list takes effect within
                // a second.
                advertisementModels = model.Items;
                foreach (var item in model.Items)
                {
                    CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                    {
                        ID = item.Id,
                        Src = item.Path,
                        Status = "WAITING"
                    });
                }
                // Cleared so the next tick treats the chosen ad as a switch, even when its id
                // matches the ad shown before.
                currentAdModel = null;
            }
            else
            {
                advertisementModels.Clear();
                CurrentStatus.ProgramChildNodeAttrs.Clear();
            }
        }
        /// <summary>
        /// A provider failure is handled like an empty list: the area is ended on the dispatcher.
        /// </summary>
        public void OnError()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                element.EmptyComplate();

            }));
        }
        #endregion

        /// <summary>
        /// 广告任务执行定时回调事件函数
        /// </summary>
        private void AdProgramTask_Run(object sender, EventArgs e)
        {
            // Runs on each one-second tick, in this order: pick the best ad, tear down the current
            // content if nothing is eligible or the choice changed, check completion, then start
            // the new ad. Because completion is checked before anything new starts, the area can
            // end without showing another ad.
            if (!StopRequested)
            {
                AdSendModel adModel = null;
                //查找合适的广告
                if (advertisementModels != null)
                    adModel = AdProgramHelper.GetSuitable(advertisementModels);
                //如果未查找到合适的广告或广告发生切换，则进行播放前的清除工作
                if (adModel == null || CompareElement(adModel))
                {
                    // DispatcherTimer ticks already run on this dispatcher's thread, so Invoke
                    // runs the block at once.
                    this.Dispatcher.Invoke(
                        new Action(
                        delegate

                        {
                            try
                            {
                                if (currentAdModel == null)
                                {
                                    // Nothing is shown, so there is nothing to clear.
                                    return;
                                }
                                lock (currentAdModel)
                                {
                                    Visibility = System.Windows.Visibility.Hidden;
                                    this.Children.Clear();
                                    if (mp != null)
                                    {
                                        // The player object itself is kept, so a later video ad
                                        // calls Play on the same instance.
                                        mp.Relase();

                                    }
                                    currentAdModel = null;
                                }
                            }
                            catch
                            {
                            }
                        }
                        ));
                }


                // Completion fires when no ad is eligible or the chosen ad's count equals
                // ComplateTimes. Example: with ComplateTimes 1 and GetTimes() 1, OnComplate is
                // called and ComplateTimes becomes 2. If OnComplate returns true, the tick stops
                // here; if false, the next completion needs a count of 2.
                bool completed = false;
                if (adModel == null || adModel.GetTimes() == ComplateTimes)
                {
                    ComplateTimes++;
                    completed = element.OnComplate();
                }
                if (completed)
                {
                    return;
                }


                //如果广告可以播放，而且该广告与当前广告不一致的话，就切换为当前广告
                if (adModel != null && CompareElement(adModel))
                {
                    // Switching is paused while the new content is set up; each media branch
                    // restarts the timer with the new ad's length.
                    switcherTimer.IsEnabled = false;
                    //标志当前播放的状态
                    foreach (ElementItemStatus item in CurrentStatus.ProgramChildNodeAttrs)
                    {
                        if (item.ID == CurrentPlayItem)
                        {
                            item.Status = "WAITING";
                        }
                        if (item.ID == adModel.Id)
                        {
                            item.Status = "PLAYING";
                        }
                    }
                    CurrentPlayItem = adModel.Id;
                    switch (adModel.Type)
                    {
                        // The image is added only when the file exists. A zero-length picture gets
                        // its count raised at once and no switch timer, so the next tick may
                        // already choose another ad. A missing file also raises the count, which
                        // lets the selection move on.
                        case "picture"://图片
                            {
                                Dispatcher.Invoke(new Action(delegate ()
                                {
                                    // The ad path is appended straight to the resource folder, so
                                    // it must begin with a separator to form a valid path.
                                    string resultPicPath = GetADPath(element.DataProvider.FilePrefix) + adModel.Path;
                                    if (File.Exists(resultPicPath))
                                    {
                                        if (switcherTimer != null)
                                        {
                                            this.image = new Image();
                                            this.image.Stretch = Stretch.Fill;
                                            this.Children.Add(this.image);
                                            BitmapImage bitmap = new BitmapImage(new Uri(resultPicPath));
                                            this.image.Source = bitmap.Clone();
                                        }
                                        currentAdModel = adModel;
                                        if (adModel.Length == 0)
                                        {
                                            if (!adModel.AddTimes())
                                            {
                                                adModel.ClearTimes();
                                            }
                                        }
                                        else
                                        {
                                            switcherTimer.Interval = TimeSpan.FromSeconds(adModel.Length);
                                            switcherTimer.IsEnabled = true;
                                            adType = "ad_picture";
                                        }

                                    }
                                    else
                                    {
                                        if (!adModel.AddTimes())
                                        {
                                            adModel.ClearTimes();
                                        }
                                    }
                                    // Written on every switch to a picture, whether or not the
                                    // file exists, with the length in milliseconds. Example: a
                                    // length of 15 gives 15000.
                                    PlayerLog.Statistic_WriteLog(cfg.LogSize, "adarea", element.DataProvider.ProgramID, adModel.Path, adModel.Length * 1000);

                                }));
     
                                break;
                            }
                        // The native player is created on the first video, using the window handle
                        // and config, and its completion goes to mp_PlayCompletd. The window
                        // position is recomputed on every video switch. Volume 0 means muted. A
                        // zero-length video sets IsMediaLenZero and starts no timer, so its count
                        // rises in mp_PlayCompletd when playback ends.
                        case "video":
                            {
                                this.Dispatcher.Invoke(new Action(delegate ()
                                {
                                    if (mp == null)
                                    {
                                        mp = new NYMediaPlayer(this.CurrentHandler, ref cfg);
                                        mp.PlayCompletd += new CB(mp_PlayCompletd);
                                    }
                                    string resultVideoPath = GetADPath(element.DataProvider.FilePrefix) + adModel.Path;
                                    PlayFileListItem playFileItem = new PlayFileListItem(element.ElementData["id"], resultVideoPath, adModel.Volume);
                                   
                                    // tryGetWindows writes the PlayerPoint field, which the
                                    // arguments below read.
                                    tryGetWindows(ref PlayerPoint);
                                    if (mpArgs == null)
                                    {
                                        mpArgs = new VideoPlayerArgs(playFileItem.ItemID, playFileItem.Volume, playFileItem.Volume == 0, playFileItem.ItemFile,
                                            0, cfg.CanPlaycontinue, (int)PlayerPoint.X, (int)PlayerPoint.Y, element.width, element.height,
                                            cfg.PlayerMode, cfg.IsDebug, cfg.IsVideoMenu);
                                    }
                                    else
                                    {

                                        mpArgs.Left = (int)PlayerPoint.X;
                                        mpArgs.Top = (int)PlayerPoint.Y;
                                        mpArgs.Width = element.width;
                                        mpArgs.Height = element.height;
                                        mpArgs.Appid = playFileItem.ItemID;
                                        mpArgs.Volume = playFileItem.Volume;
                                        mpArgs.Mute = playFileItem.Volume == 0;
                                        mpArgs.VideoFile = playFileItem.ItemFile;


                                    }
 
                                    // The arguments are built even for a missing file; in that
                                    // case only the count is raised, so the selection can move on.
                                    if (File.Exists(resultVideoPath))
                                    {
                                        if (switcherTimer != null)
                                        {
                                            mp.Play(mpArgs);
                                            
                                        }
                                        currentAdModel = adModel;
                                        if (adModel.Length==0)
                                        {
                                            IsMediaLenZero = true;
                                        }
                                        else
                                        {
                                            IsMediaLenZero = false;
                                            switcherTimer.Interval = TimeSpan.FromSeconds(adModel.Length);
                                            switcherTimer.Start();
                                        }
                                        adType = "ad_video";
                                    }
                                    else
                                    {
                                        if (!adModel.AddTimes())
                                        {
                                            adModel.ClearTimes();
                                        }
                                    }
                                }));
                                break;
                            }
                        // Runs directly on the tick's thread without Dispatcher.Invoke. The path's
                        // forward slashes become backslashes before the existence check. A
                        // zero-length Flash ad has its count raised at once through PlayNext.
                        case "flash":
                            {
                                //处理未显示flash的问题
                                if (flashControl != null)
                                {
                                    string flashPath = GetADPath(element.DataProvider.FilePrefix) + adModel.Path;
                                    int len = adModel.Length;
                                    flashPath = flashPath.Replace("/", "\\");
                                    if (File.Exists(flashPath))
                                    {
                                        Children.Add(flashControl);
                                        flashControl.Length = len;
                                        flashControl.Url = flashPath;
                                        flashControl.Play();
                                        adType = "ad_flash";
                                        currentAdModel = adModel;
                                        if (adModel.Length == 0)
                                        {
                                            IsMediaLenZero = true;
                                            PlayNext(false);
                                        }
                                        else
                                        {
                                            switcherTimer.Interval = TimeSpan.FromSeconds(adModel.Length);
                                            switcherTimer.Start();

                                        }

                                    }
                                    else
                                    {
                                        if (!adModel.AddTimes())
                                        {
                                            adModel.ClearTimes();
                                        }

                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                    Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Called when a video ends. It logs the file path with the data prefix removed. If the
        /// file still exists, it replays the same arguments, raising the count first for
        /// zero-length ads, so the video loops until a tick switches away. If the file is gone, it
        /// stops the switch timer and raises the count.
        /// </summary>
        private void mp_PlayCompletd()
        {
            if (mp != null&&mpArgs!=null)
            {
                PlayerLog.Statistic_WriteLog(cfg.LogSize, "adarea", element.DataProvider.ProgramID, mpArgs.VideoFile.Replace(element.DataProvider.FilePrefix, ""));

                if (File.Exists(mpArgs.VideoFile))
                {
                    if (IsMediaLenZero) PlayNext(false);
                    mp.Play(mpArgs);
                }
                else
                {
                       switcherTimer.IsEnabled = false;
                    PlayNext(false);
                }
            }
        }
        /// <summary>
        /// Called when a Flash movie ends, and only acts for ads with a nonzero length, since
        /// zero-length ones were already counted on start. It replays while the file exists;
        /// otherwise it stops the switch timer and raises the count.
        /// </summary>
        private void flash_PlayCompletd(bool isError)
        {
            if (flashControl != null && flashControl.Length != 0)
            {
                PlayerLog.Statistic_WriteLog(cfg.LogSize, "adarea", element.DataProvider.ProgramID, flashControl.Url.Replace(element.DataProvider.FilePrefix, ""));
                if (!string.IsNullOrEmpty(flashControl.Url))
                {
                    if (File.Exists(flashControl.Url))
                    {
                            flashControl.Play();
                    }
                    else
                    {
                            switcherTimer.IsEnabled = false;
                        PlayNext(false);
                    }
                }
            }
        }
        /// <summary>
        /// Fires every ad-length seconds and raises the count. It keeps firing at that interval
        /// until the run loop changes the interval or disables the timer.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            PlayNext(false);
        }

        #region 文件夹与文件操作
        /// <summary>
        /// 根据platform.xml中的广告路径获取本地完整路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public String GetADPath(String path)
        {
            // Takes the parent folder of the prefix and appends "ad_resource". Example:
            // "C:\play\files" gives "C:\play\ad_resource". A trailing separator makes
            // Directory.GetParent return the prefix folder itself, so "C:\play\files\" gives
            // "C:\play\files\ad_resource".
            return Directory.GetParent(path).FullName + @"\" + "ad_resource";
        }
        public bool CompareElement(AdSendModel adModel)
        {
            // True means "different from what is shown": nothing is current, or the ids differ.
            if (currentAdModel == null || adModel.Id != currentAdModel.Id)
            {
                return true;
            }
            return false;
        }


        #endregion
        /// <summary>
        /// 停止任务
        /// </summary>
        public void AdProgramTask_Stop()
        {
            // Only raises the flag; Play clears it on the next fresh start.
            StopRequested = true;
        }


        public ElementStatus GetStatus()
        {
            // Returns the live object, not a copy; the run loop keeps changing its item states.
            return this.CurrentStatus;
        }
    }
}
