/*
 * Runs a borderless WPF window that samples frames from an RGB camera and an optional infrared
 * camera, checks them for a live face, and matches that face against a list of candidate faces. A
 * DispatcherTimer drives Timer_Tick, which screenshots the video controls, runs a quick liveness
 * detection on lvEngine, then takes a feature with mainEngine and passes it to CompareFaceAsync.
 * CompareFaceAsync compares on a background task and publishes the best candidate through
 * FaceResult. The candidates come either from the Bitmap constructor as a single face or from
 * SyncTodayFaces, which reads a daily cache file or downloads the list after the window loads.
 * Closing waits for a running comparison and then releases both engines.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RendaDex.Media.NetWork;
using NLog;
using FaceRecognition.ArcSoft;
using FaceRecognition.ArcSoft.Models;
using FaceRecognition.ArcSoft.Utils;
using System.Drawing;
using Newtonsoft.Json;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace RendaDex.Media.PlayerComponent.Queue
{
    public partial class FaceRecognition : Window
    {
        /// <summary>
        /// Cache of the downloaded candidate list, kept under the application base directory;
        /// SyncTodayFaces treats it as stale when it was last written before today.
        /// </summary>
        private static string facepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TodayFaces/facelist.txt");
        private bool islive = false;
        /// <summary>
        /// Normal tick period in milliseconds; Timer_Tick switches to a 2 second period after 10
        /// seconds without a detected face and comes back to this value on the next detection.
        /// </summary>
        private double interval = 50;
        private DispatcherTimer timer = new DispatcherTimer();
        private Logger nlog = LogManager.GetCurrentClassLogger();
        private object faceResult;
        private Stopwatch sw = new Stopwatch();
        private DateTime lastDetectSuccessTime;
        private int compareModel = 1;

        public static string[] VideoSources { get; set; }
        public int RgbIndex { get; set; }
        public int LiveIndex { get; set; }
        /// <summary>
        /// The setter recolours faceRect1, green-yellow when live and red otherwise; Timer_Tick
        /// only assigns it while no result is held, so a shown match keeps its colour.
        /// </summary>
        public bool IsLive {
            get {
                return islive;
            }
            set {
                islive = value;
                if (islive)
                    faceRect1.Stroke = System.Windows.Media.Brushes.GreenYellow;
                else
                    faceRect1.Stroke = System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// Any non-null value shows the confirm and skip buttons and the result border, including
        /// the boxed false that CloseWindow assigns; null hides them and lets new comparisons
        /// start.
        /// </summary>
        public object FaceResult
        {
            get
            {
                return faceResult;
            }

            set
            {
                faceResult = value;
                if (faceResult != null)
                {
                    confirmBtn.Visibility = Visibility.Visible;
                    skipBtn.Visibility = Visibility.Visible;
                    faceresultBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    confirmBtn.Visibility = Visibility.Collapsed;
                    skipBtn.Visibility = Visibility.Collapsed;
                    faceresultBorder.Visibility = Visibility.Hidden;
                }
            }
        }

        public long takephoto = 0;
        public long detectface1 = 0;
        public long detectface2 = 0;
        public long takefeature = 0;
        public long compareface = 0;
        public int tickcount = 0;
        /// <summary>
        /// Incremented once for each tick that reaches detection and written into every timing log
        /// line, so the stages of one frame can be matched up in the log.
        /// </summary>
        public int fdcount = 0;
        
        HttpClient client = new HttpClient();
        
        private string datongface_url = "http://localhost:9101/sw.aspx?responderId=datongResponder&action=gettodayfaces";

        /// <summary>
        /// When no IR source is configured this is the same instance as mainEngine, so
        /// Window_Closed checks IsInitialized before uninitialising it.
        /// </summary>
        ArcSoftEngine lvEngine;//活体检测引擎
        ArcSoftEngine mainEngine;
        /// <summary>
        /// Entries are dynamic and must expose faceFeature and name, which CompareFaceAsync reads;
        /// SyncTodayFaces leaves a list that is already set untouched, so the one built by the
        /// Bitmap constructor is kept.
        /// </summary>
        List<dynamic> FaceList;

        /// <summary>
        /// AsyncState of this task is the FaceInfo being compared; Timer_Tick's finally block
        /// checks it to decide who disposes the frame and the FaceInfo.
        /// </summary>
        Task<object> compareTask;
        private bool isCanceled;

        public FaceRecognition()
        {
            InitializeComponent();
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            NameValueCollection appconfig = System.Configuration.ConfigurationManager.AppSettings;
            // Replaces the initial URL with the configured host, the responder path and the action
            // name joined with no separator, so the config values must carry their own delimiters.
            datongface_url = appconfig["host"] + appconfig["faceResponder"] + "gettodayfaces";

            // int.Parse throws when either key is missing or not a number, so the window cannot be
            // built without both settings.
            RgbIndex = int.Parse(appconfig["rgbCameraIndex"]);
            LiveIndex = int.Parse(appconfig["livenessCameraIndex"]);

            VideoSources = global::WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputNames;
            Closed += Window_Closed;
            mainEngine = new ArcSoftEngine(ASF_DetectMode.ASF_DETECT_MODE_IMAGE, ArcSoftFace_OrientCode.ASF_OC_0, 4, 5,
                 (int)(FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_FACERECOGNITION | FaceEngineMask.ASF_AGE | FaceEngineMask.ASF_GENDER | FaceEngineMask.ASF_LIVENESS), ASF_CompareModel.ASF_LIFE_PHOTO);

            // With no video inputs the timer and Loaded handler are never wired and lvEngine stays
            // null, so the window shows but never detects or loads faces.
            if (VideoSources != null && VideoSources.Length > 0)
            {
                // An out-of-range index is swallowed and leaves the source empty; the checks below
                // then throw for a missing RGB camera and fall back to liveness on mainEngine for
                // a missing IR camera.
                try
                {
                    rgbvideo.VideoCaptureSource = VideoSources[RgbIndex];
                    irvideo.VideoCaptureSource = VideoSources[LiveIndex];
                }
                catch (IndexOutOfRangeException) { }
                if (string.IsNullOrEmpty(rgbvideo.VideoCaptureSource))
                    throw new Exception("摄像头初始化失败");
                if (string.IsNullOrEmpty(irvideo.VideoCaptureSource))
                    lvEngine = mainEngine;
                else
                    lvEngine = new ArcSoftEngine(ASF_DetectMode.ASF_DETECT_MODE_IMAGE, ArcSoftFace_OrientCode.ASF_OC_0, 4, 5,
                        (int)(FaceEngineMask.ASF_FACE_DETECT | FaceEngineMask.ASF_IR_LIVENESS), ASF_CompareModel.ASF_LIFE_PHOTO);
                timer.Interval = TimeSpan.FromMilliseconds(interval);
                timer.Tick += Timer_Tick;
                Loaded += Window_Loaded;
            }
        }

        /// <summary>
        /// Verifies against a single reference photo instead of the downloaded list: the photo is
        /// scaled, its feature taken, and a one-entry FaceList built from it. It throws with the
        /// engine's error text when no face is found, and disposes the scaled copy in either case.
        /// </summary>
        public FaceRecognition(Bitmap bitmap, string name = null) : this()
        {
            compareface = 2;
            // compareface is set to 2 and cast to the comparison model, so this constructor
            // changes mainEngine's model from the one given at construction.
            mainEngine.CompareModel = (ASF_CompareModel)compareface;
            int res;
            Bitmap src = ImageUtil.ScaleImage(bitmap);
            try
            {
                FaceInfo info = mainEngine.DetectAndTakeFaceFeature(src, out res, true, false);
                if (info == null)
                    throw new Exception(string.Format(" 人脸识别错误: {0}", MERRInfo.Info(res)));
                var face = new
                {
                    name = name,
                    faceFeature = info.Feature,
                    age = string.Empty
                };
                FaceList = new List<object>
                {
                    face
                };
            }
            finally
            {
                if (src != null)
                    src.Dispose();
            }
        }

        /// <summary>
        /// Resetting lastDetectSuccessTime here makes the 10 second backoff count from load; the
        /// sync runs on the thread pool because it may block on a download, and its errors are only
        /// logged.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
            lastDetectSuccessTime = DateTime.Now;
            ThreadPool.QueueUserWorkItem(o =>
            {
                try { SyncTodayFaces(); }
                catch (Exception ex) { nlog.Error(ex); }
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer first means no new tick can start a comparison; Wait then blocks
            // the UI thread until a running comparison returns, before the engines it uses are
            // released.
            timer.Stop();
            if (compareTask != null && !compareTask.IsCompleted) compareTask.Wait();
            if (FaceList != null) FaceList.Clear();
            if (mainEngine != null)
                mainEngine.UninitialEngine();
            if (lvEngine != null && lvEngine.IsInitialized)
                lvEngine.UninitialEngine();
            mainEngine = null;
            lvEngine = null;
        }

        private void returnBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void skipBtn_Click(object sender, RoutedEventArgs e)
        {
            FaceResult = null;
        }
        
        /// <summary>
        /// The timer is stopped while a frame is processed and restarted at the end or on early
        /// failure, so ticks never overlap; a tick that finds a comparison running returns before
        /// stopping it.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (rgbvideo.HasVideo == false)
            {
                faceRect1.Visibility = Visibility.Hidden;
                return;
            }
            if (compareTask != null && compareTask.Status == TaskStatus.Running) return;
            timer.Stop();
            sw.Restart();
            fdcount++;

            bool islive = false;
            int res;
            // With an IR camera, liveness is judged on the IR frame, while the feature and the
            // rectangle of a live face come from the RGB frame.
            FrameworkElement liveSource = string.IsNullOrEmpty(irvideo.VideoCaptureSource) ? rgbvideo : irvideo;
            Bitmap liveFrame = ScreenShot(liveSource);
            Bitmap rgbFrame = ScreenShot(rgbvideo);
            nlog.Info("fdcount {0} , takephoto {1}", fdcount, sw.ElapsedMilliseconds);
            FaceInfo info = null;
            try
            {
                info = QuickDetect(liveFrame);
                nlog.Info("fdcount {0} , detectface1 {1}", fdcount, sw.ElapsedMilliseconds);
                if (info != null)
                {
                    lastDetectSuccessTime = DateTime.Now;
                    if (timer.Interval.TotalMilliseconds > 50)
                        timer.Interval = TimeSpan.FromMilliseconds(interval);
                    // A non-zero Liveness counts as live; only then is the RGB frame detected
                    // again and, if no result is held, a comparison started.
                    if (info.Liveness != 0)
                    {
                        islive = true;
                        info.Dispose();
                        info = mainEngine.DetectAndTakeFaceFeature(rgbFrame, out res, false, false);//预览帧用RGB摄像头
                        nlog.Info("fdcount {0} , detectface2 {1}", fdcount, sw.ElapsedMilliseconds);
                        // The early return still runs the finally block, so both frames and any
                        // FaceInfo are released.
                        if (res != 0 || info == null)
                        {
                            Log(MERRInfo.Info(res));
                            timer.Start();
                            return;
                        }
                        if (faceResult == null)
                            CompareFaceAsync(info);
                    }
                    else
                    {
                        islive = false;
                        ClearMessage();
                    }
                    var x = info.Left;
                    var y = info.Top;
                    var width = info.Width;
                    var height = info.Height;

                    var oldx = Canvas.GetLeft(faceRect1);
                    var oldy = Canvas.GetTop(faceRect1);

                    Canvas.SetLeft(faceRect1, x);
                    Canvas.SetTop(faceRect1, y);
                    faceRect1.Width = width;
                    faceRect1.Height = height;

                    // The rectangle is hidden when the face jumps more than 50 pixels on either
                    // axis since the last tick, e.g. moving from x=100 to x=160, and shows again
                    // once it stays near.
                    if (Math.Abs(oldx - x) > 50 || Math.Abs(oldy - y) > 50) faceRect1.Visibility = Visibility.Hidden;
                    else faceRect1.Visibility = Visibility.Visible;

                    // Sex 0 shows the male label, 1 the female label, and any other value the
                    // unknown label.
                    switch (info.Sex)
                    {
                        case 0:
                            sexBlk.Text = "男";
                            break;
                        case 1:
                            sexBlk.Text = "女";
                            break;
                        default:
                            sexBlk.Text = "未知";
                            break;
                    }
                }
                else
                {
                    islive = false;
                    faceRect1.Visibility = Visibility.Hidden;
                    // Once the last detection is 10 seconds old, the period becomes 2 seconds to
                    // reduce load while nobody is in front of the camera.
                    if (DateTime.Now.Subtract(lastDetectSuccessTime).Seconds >= 10)
                        timer.Interval = TimeSpan.FromSeconds(2);
                    ClearMessage();
                }
                if (faceResult == null) IsLive = islive;
            }
            finally
            {
                if (liveFrame != null) liveFrame.Dispose();
                // If CompareFaceAsync just started a task for this info, it already holds
                // compareTask here because it runs synchronously up to its await; that method then
                // owns info, and the RGB frame is disposed only after the task ends. Otherwise
                // both are disposed now.
                if (compareTask != null && compareTask.AsyncState == info) compareTask.ContinueWith(t => rgbFrame.Dispose());
                else
                {
                    if (info != null) info.Dispose();
                    if (rgbFrame != null) rgbFrame.Dispose();
                }
            }
            timer.Start();
        }

        private FaceInfo QuickDetect(Bitmap img)
        {
            // The mode value passed to DetectFace depends on whether an IR source is configured.
            int model = string.IsNullOrEmpty(irvideo.VideoCaptureSource) ? 513 : 1793;
            int res;
            FaceInfo info = lvEngine.DetectFace(img, out res, model, true);
            if (res != 0)
                Log(MERRInfo.Info(res));
            return info;
        }

        /// <summary>
        /// A new comparison starts only when there is no earlier task or it has finished; otherwise
        /// the call does nothing and Timer_Tick disposes info itself.
        /// </summary>
        private async void CompareFaceAsync(FaceInfo info)
        {
            if (compareTask == null 
            || compareTask.Status == TaskStatus.RanToCompletion
            || compareTask.Status == TaskStatus.Canceled 
            || compareTask.Status == TaskStatus.Faulted)
            {
                compareTask = Task<object>.Factory.StartNew((o) =>
                {
                    dynamic face = null;
                    FaceInfo currentFace = o as FaceInfo;
                    var currentFeature = currentFace.Feature;
                    // When detection returned no feature, it is taken from the largest face
                    // rectangle of the same frame.
                    if (currentFeature == null) {
                        currentFeature = mainEngine.TakeFaceFeature(currentFace.Rect[currentFace.MaxRECTIndex], currentFace.Orient, currentFace.Image);
                    }
                    //为兼容初次加载老弱病残和儿童，对比的时候需要检查对比对象是否有人脸特征数据
                    if (currentFeature == null || currentFeature.Length < 1) return null;

                    nlog.Info("fdcount {0} , takefeature {1}", fdcount, sw.ElapsedMilliseconds);
                    float similarity;
                    // The best candidate is the one with the highest similarity among successful
                    // comparisons; e.g. scores 0.4, 0.7 and 0.6 pick the 0.7 candidate with count
                    // 3. If none scores above 0, face stays null and no result is set.
                    float max = 0;
                    var count = 0;
                    if (FaceList != null && FaceList.Count > 0)
                    {
                        foreach (var candidate in FaceList)
                        {
                            if (mainEngine.FeatureCompare(currentFeature, candidate.faceFeature, out similarity))
                            {
                                count++;
                                if (similarity > max)
                                {
                                    face = candidate;
                                    max = similarity;
                                }
                            }
                        }
                        nlog.Info("fdcount {0} , featurecompare {1}, FaceList.Count : {2}", fdcount, sw.ElapsedMilliseconds, FaceList.Count);
                    }
                    // Labels are updated through the dispatcher because this runs on a pool
                    // thread; similarity and count are shown even when no candidate matched.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if(face!=null)
                            nameBlk.Text = face.name;
                        similartyBlk.Text = max.ToString();
                        countBlk.Text = count.ToString();
                    }));
                    currentFeature = null;
                    return face;
                }, info);

                // The await resumes on the UI thread captured from Timer_Tick, so the FaceResult
                // setter can touch controls.
                var compareResult = await compareTask;
                info.Dispose();
                if (compareResult != null) FaceResult = compareResult;
            }
        }

        /// <summary>
        /// DialogResult is only set when the window was shown modally and has no result yet, since
        /// setting it on a non-modal window throws; a false result also sets FaceResult to boxed
        /// false rather than a match.
        /// </summary>
        public void CloseWindow(bool dialogresult)
        {
            isCanceled = true;
            if (!dialogresult) FaceResult = false;
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                if (!DialogResult.HasValue)
                    DialogResult = dialogresult;
            Close();
            return;
        }

        /// <summary>
        /// The cache file is reused when it is non-empty and was written today; otherwise the list
        /// is downloaded and, when the JSON field "first" reads as True, the array in "second" is
        /// loaded and written back to the cache for later runs that day.
        /// </summary>
        private void SyncTodayFaces()
        {
            if (FaceList == null)
            {
                FileInfo f = new FileInfo(facepath);
                if (!f.Directory.Exists) f.Directory.Create();
                if (!f.Exists || f.Length < 1 || f.LastWriteTime < DateTime.Today)
                {
                    string response = client.Get(datongface_url, 300000);
                    if (!string.IsNullOrEmpty(response))
                    {
                        JObject result = JObject.Parse(response);
                        if (result["first"].ToString() == "True")
                        {
                            FaceList = JsonConvert.DeserializeObject<List<object>>(result["second"].ToString());
                            this.Dispatcher.Invoke(() => totalBlk.Text = FaceList.Count.ToString());
                            if (FaceList != null) using (StreamWriter writer = File.CreateText(facepath)) writer.Write(result["second"].ToString());
                        }
                    }
                }
                else
                {
                    FaceList = JsonConvert.DeserializeObject<List<object>>(File.ReadAllText(facepath));
                    this.Dispatcher.Invoke(() => totalBlk.Text = FaceList.Count.ToString());
                }
            }
        }

        /// <summary>
        /// Renders the element at its current layout size and 96 DPI, encodes it as JPEG and
        /// decodes it into a GDI+ Bitmap the caller must dispose; the encoder is new, so its frame
        /// list is empty and the Add branch is taken.
        /// </summary>
        private Bitmap ScreenShot(FrameworkElement element)
        {
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96d, 96d, System.Windows.Media.PixelFormats.Default);
            renderTargetBitmap.Render(element);
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            if (encoder.Frames.Count == 0)
            {
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            }
            else
            {
                encoder.Frames[0] = BitmapFrame.Create(renderTargetBitmap);
            }
            using (Stream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Name and sex are cleared only while no result is held, so a shown match keeps its
        /// labels.
        /// </summary>
        private void ClearMessage()
        {
            if (faceResult == null) { nameBlk.Text = sexBlk.Text = null;}
        }

        private void Log(string s)
        {
        }
    }
}
