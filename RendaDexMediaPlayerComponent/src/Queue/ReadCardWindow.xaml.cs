/*
 * Runs an ID-card check window that starts a background read on the reader chosen by the CardType
 * app setting. It then waits for a card, a manual entry, a face match or a timeout. A successful
 * read stores the reader's raw record in ReadCardData and goes on to Authentication.
 * Authentication can ask for a phone number, and the ID number, in an InputWindow, and runs a face
 * check when isFace is set. The back button collects the numbers by hand, and the camera button
 * identifies the person by face after cancelling the pending read. CloseWindow sets DialogResult
 * once, cancels the read and closes. Callers then read ReadCardData, ReadCardResult, IDCardNumber,
 * PhoneNumber and PersonName.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using HSCardReader;
using YACardReader;
using FaceRecognition;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Queue
{
    /// <summary>
    /// ReadCardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReadCardWindow:Window
    {
        /// <summary>
        /// Inactivity timer: it ticks every 10 seconds from construction and closes the window with
        /// false unless isUsing was set since the last tick.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Set by any mouse or touch press and cleared by each tick.
        /// </summary>
        bool isUsing;

        /// <summary>
        /// Raw record from the reader; its concrete type depends on CardType, as ReadIdCard shows.
        /// It stays null until a read succeeds and is cleared again if phone entry is cancelled.
        /// </summary>
        public object ReadCardData = null;
        public bool ReadCardResult = false;

        /// <summary>
        /// One instance of each reader is created, but only the one picked by CardType is used.
        /// </summary>
        NYCardReader.ICardReader nyreader = null;
        HSCardReader.ICardReader hsreader = null;
        YACardReader.ICardReader yareader = null;

        /// <summary>
        /// Sets the active reader's IsCancel flag; CloseWindow and cameraBtn_Click invoke it to
        /// stop a read in progress.
        /// </summary>
        Action _cancelAction;
        /// <summary>
        /// The current background read; WaitingReadCard will not start another while this one is
        /// still running.
        /// </summary>
        Task<ReadIDCardModel> task;
        FaceRecognition facewin;

        /// <summary>
        /// inputidcard allows typing the ID number by hand, inputphone asks for a phone number
        /// after the read, and isFace turns on the face step in Authentication.
        /// </summary>
        bool inputidcard, inputphone,isFace;

        public DependencyObject RelativeObject { get; set; }

        public string IDCardNumber { get; private set; }

        public string PhoneNumber { get; private set; }
        public string PersonName { get; private set; }

        /// <summary>
        /// "NY" and "HS" choose those readers; any other value, including a missing setting, falls
        /// through to the Yinan reader.
        /// </summary>
        public string CardType { get; private set; }

        /// <summary>
        /// 比对方式，1摄像头现场采集，2使用二代证头像
        /// </summary>
        public int CompareModel { get; set; }

        NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        public string ReadCardMsg = "";//读卡返回的信息

        /// <summary>
        /// 输入身份证和电话
        /// </summary>
        public ReadCardWindow()
        {
            // The timer starts here, so the 10-second inactivity limit runs from construction, not
            // from Loaded.
            InitializeComponent();
            ReadCardData = null;
            CardType = ConfigurationManager.AppSettings["CardType"];

            //timeout timer

            nyreader = new NYCardReader.SynjonesCardReader();
            hsreader = new HSCardReader.SdtapiCardReader();
            yareader = new YinanCardReader();

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(10);
            timer.Tick += Timer_Tick ;
            timer.Start();



        }
        //是否输入身份证，是否输入手机号
        public ReadCardWindow(bool inputid = false,bool vidcard=true, bool vphone = false,bool vface=false,int compareModel=1) : this()
        {
            // This runs after the parameterless constructor, so the readers and the timer already
            // exist when WaitingReadCard starts the read. inputidcard is only set when card
            // reading is on; otherwise it keeps false.
            if (vidcard)
            {
                inputidcard = inputid;
                WaitingReadCard();
            }

            if (vphone)
            {
                inputphone = vphone;

            }

            // CompareModel is taken from the argument only when the face button is enabled.
            if (vface)
            {
                cameraBtn.IsEnabled = true;
                cameraBtn.Visibility = Visibility.Visible;
                CompareModel = compareModel;
            }
        }
        /// <summary>
        /// 等待读卡
        /// </summary>
        private void WaitingReadCard()
        {
            // A new read starts only when there is no task or the last one reached a terminal
            // state; otherwise the call just logs.
            if(task==null|| task.Status== TaskStatus.RanToCompletion||task.Status== TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
            {
                Func<ReadIDCardModel> readCard = null;

                if (CardType == "NY")
                {
                    _cancelAction = () => { nyreader.IsCancel = true; };
                    // Cleared before the read starts so a cancel left from an earlier read does
                    // not stop this one at once.
                    nyreader.IsCancel = false;
                    readCard = () =>
                    {
                        var model = new ReadIDCardModel();
                        model.IsSuccess = nyreader.ReadCard(out model.Data,out model.Message);
                        // IsCancel is sampled after ReadCard returns, so the continuation can tell
                        // a cancelled read from a failed one.
                        model.IsCancel = nyreader.IsCancel;
                        return model;
                    };

                }
                else if (CardType == "HS")
                {
                    string port = ConfigurationManager.AppSettings["Port"].ToString();
                    // An empty Port leaves readCard null, so no task starts; the window then waits
                    // for manual entry, the camera or the timeout, with only ReadCardMsg set.
                    if (!string.IsNullOrEmpty(port))
                    {
                        _cancelAction = () => { hsreader.IsCancel = true; };
                        hsreader.IsCancel = false;
                        readCard = () =>
                        {
                            var model = new ReadIDCardModel();
                            // Port is parsed as an int on each read and passed as the reader's
                            // third argument.
                            model.IsSuccess = hsreader.ReadCard(out model.Data,out model.Message, int.Parse(port));
                            model.IsCancel = hsreader.IsCancel;
                            return model;
                        };

                    }
                    else
                    {
                        ReadCardData = null;
                        ReadCardMsg = "请设置端口号!";
                    }
                }
                else
                {
                    string port = ConfigurationManager.AppSettings["Port"].ToString();
                    if (!string.IsNullOrEmpty(port))
                    {
                        _cancelAction = () => { yareader.IsCancel = true; };
                        yareader.IsCancel = false;
                        readCard = () =>
                        {
                            var model = new ReadIDCardModel();
                            model.IsSuccess = yareader.ReadCard(out model.Data,out model.Message, int.Parse(port));
                            model.IsCancel = yareader.IsCancel;
                            return model;
                        };

                    }
                    else
                    {
                        ReadCardData = null;
                        ReadCardMsg = "请设置端口号!";
                    }
                }

                if (readCard != null)
                {
                    // LongRunning hints that the read should get a dedicated thread, because
                    // ReadCard blocks until a card arrives or IsCancel is set.
                    task = Task<ReadIDCardModel>.Factory.StartNew(readCard, TaskCreationOptions.LongRunning);
                    // The continuation runs on the synchronization context captured here; both
                    // callers run on the UI thread, so it may touch the window.
                    task.ContinueWith((t) =>
                    {
                        try
                        {
                            var data = t.Result;
                            ReadCardMsg = data.Message;
                            // There are three outcomes. Success with data runs Authentication. A
                            // failure that was not cancelled shows the reader's message and closes
                            // with false. A cancelled read does nothing, since whoever cancelled
                            // it is closing the window or switching to the camera.
                            if ((!data.IsCancel) && data.IsSuccess && data.Data != null)
                            {
                                ReadCardData = data.Data;
                                ReadCardResult = true;

                                this.Dispatcher.Invoke(new Action(() => { Authentication(); }));

                            }
                            else if (!data.IsCancel)
                            {
                                if (!string.IsNullOrEmpty(ReadCardMsg))
                                {
                                    // Waits at most 1000 ms on the popup task before closing.
                                    PopupAsync(ReadCardMsg).Wait(1000);
                                }
                                CloseWindow(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // t.Result rethrows a faulted read as an AggregateException, which is
                            // logged here.
                            nlog.Error(ex);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            else
            {
                nlog.Debug("task正在运行");
            }
        }

        /// <summary>
        /// The ID number in ReadCardData, whose type depends on the reader (CardType), read as
        /// TakeTicketButton reads it.
        /// </summary>
        private string ReadIdCard()
        {
            if (CardType == "NY")
            {
                return ((NYCardReader.SynjonesCardReader.IDCardData)ReadCardData).IDCardNo;
            }
            if (CardType == "HS")
            {
                return ((HSCardReader.SdtapiCardReader.IDCardData)ReadCardData).IDCardNo;
            }
            return ((YinanCardReader.PERSONINFOW)ReadCardData).cardId;
        }

        /// <summary>
        /// These are fields rather than properties so ReadCard can fill Data and Message as out
        /// arguments.
        /// </summary>
        class ReadIDCardModel
        {
            public bool IsSuccess;
            public bool IsCancel;
            public object Data;
            public string Message;
        }

        private void InputNumbers(bool idcard, bool phone)
        {
            InputWindow inputWindow = new InputWindow(inputidcard, true, inputphone);
            inputWindow.Owner = this;
            inputWindow.ShowDialog();
            // On OK the phone number is always kept, but the ID number only when manual ID entry
            // is enabled.
            if (inputWindow.DialogResult == true)
            {
                PhoneNumber = inputWindow.PhoneNumber;

                if (this.inputidcard)
                {
                    IDCardNumber = inputWindow.IDCardNumber;
                }
            }
        }

        


        private void CloseWindow(bool dialogResult=true)
        {
            // Stopping and unhooking the timer keeps a later tick from calling CloseWindow again.
            timer.Stop();

            timer.Tick -= Timer_Tick;
            // Only the first result is kept: once DialogResult has a value, later calls with
            // another value leave it unchanged.
            if (this.DialogResult == null || !this.DialogResult.HasValue)
            {
                DialogResult = dialogResult;
            }

            if (_cancelAction != null)
            {
                // Sets the reader's IsCancel so the background ReadCard returns and its
                // continuation sees a cancelled read.
                _cancelAction.Invoke();
            }

            this.Close();
        }

        /// <summary>
        /// 验证
        /// </summary>
        private async Task Authentication()
        {
            // Yielding lets the Dispatcher.Invoke that started this return at once; the rest runs
            // later as a continuation on the UI thread.
            await Task.Yield();


            if (inputphone)
            {
                InputWindow phoneWindow = null;
                // After a successful read, the dialog gets the ID number from the card; otherwise
                // it starts empty.
                if (ReadCardData != null)
                {
                    phoneWindow = new InputWindow(ReadIdCard(), null, inputidcard, inputphone, false);
                }
                else
                {
                    phoneWindow = new InputWindow(inputidcard, inputphone, false);
                }
                phoneWindow.Owner = this;
                // Stopped so the inactivity check cannot close this window while the dialog is
                // open; it is not restarted afterwards.
                timer.Stop();
                phoneWindow.ShowDialog();
                if (phoneWindow.DialogResult == true)
                {
                    PhoneNumber = phoneWindow.PhoneNumber;

                    if (this.inputidcard)
                    {
                        IDCardNumber = phoneWindow.IDCardNumber;
                    }
                }
                else
                {
                    // Cancelling phone entry discards the card data and closes with false.
                    ReadCardData = null;
                    CloseWindow(false);
                    return;
                }
            }

            if (isFace)
            {
                InitilizeFaceWindow();

                bool passed = false;
                // Models 1 and 2 need a face match unless facewin already holds a FaceResult; any
                // other value passes without a check.
                switch (CompareModel)
                {
                    case 1:
                    case 2:
                        if (facewin.FaceResult == null)
                        {
                            var result = facewin.ShowDialog();
                            if (result.Value)
                            {
                                passed = true;
                                await PopupAsync("人证核验通过", 1500);
                            }
                        }
                        else
                        {
                            passed = true;
                        }
                        break;
                    default:
                        passed = true;
                        break;
                }
                // CloseWindow keeps the first DialogResult, so the CloseWindow(true) that follows
                // does not override this result.
                CloseWindow(passed);
            }

            CloseWindow(true);
        }

        private void InitilizeFaceWindow()
        {
            // Any face window left from an earlier attempt is closed before a new one is made.
            if (facewin != null)
            {
                facewin.CloseWindow(false);
            }
            System.Drawing.Bitmap bitmap = null;
            try
            {
                // Model 2 compares against the card photo, read from zp.bmp under chinaidcard in
                // the temp folder; other models use the camera alone.
                if (CompareModel == 2)
                {
                    string filename = Path.Combine(Path.GetTempPath(), "chinaidcard\\zp.bmp");//现将身份证头像保存为临时文件
                    if (File.Exists(filename))
                    {
                        bitmap = new System.Drawing.Bitmap(filename);
                        facewin = new FaceRecognition(bitmap);
                    }
                    else
                    {
                        // If the photo is missing or construction throws, the method returns
                        // before Owner is set, and facewin keeps its earlier value.
                        nlog.Error($"找不到身份证头像图片");
                        return;//人脸界面未初始化成功
                    }
                }
                else
                {
                    facewin = new FaceRecognition();
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return;
            }
            finally
            {
                // The bitmap is disposed on every path once FaceRecognition has been constructed
                // from it.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }

            facewin.Owner = this;
            facewin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// 提示框
        /// </summary>
        private async Task PopupAsync(string msg,int milliseconds=3000)
        {
            // Shows msg in the popup for the given milliseconds (3000 by default), then closes and
            // clears it; callers that await it keep the window up for that time.
            popuptxt.Text = msg;
            popup.IsOpen = true;

            await Task.Delay(milliseconds);
            popup.IsOpen = false;
            popuptxt.Text = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //背景
            string filename = "";
            // Manual ID entry gets its own background image and is the only case where the back
            // button is enabled.
            if (inputidcard)
            {
                filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BtnImage/sfzsb_1.jpg");
                back.IsEnabled = true;
            }
            else
            {
                filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BtnImage/sfzsb.jpg");
                back.IsEnabled = false;
            }
            if (File.Exists(filename))
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri(filename);// 设置源
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();

                background.Source = img;
            }



            //关闭按钮
            filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BtnImage/ic_cancel.png");

            if (File.Exists(filename))
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri(filename);// 设置源
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();
                if (img.CanFreeze)
                {
                    // Freezing makes the image read-only before it is placed in the brush.
                    img.Freeze();
                }
                ImageBrush myImageBrush = new ImageBrush(img);
                myImageBrush.Stretch = Stretch.None;
                closeBtn.Background = myImageBrush;
            }


            // Forces a layout pass so background.ActualWidth and ActualHeight hold real sizes; for
            // example, a 1080 × 1920 background makes back 360 × 640.
            this.UpdateLayout();
            back.Width = background.ActualWidth / 3;
            back.Height = background.ActualHeight / 3;

            closeBtn.Width = 120;
            closeBtn.Height = 120;

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press marks the window as in use, which postpones the inactivity close by one
            // tick.
            isUsing = true;
        }

        private void Window_TouchDown(object sender, TouchEventArgs e)
        {
            isUsing = true;
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            // On the manual path both numbers come from the dialog; ReadCardData is not set here
            // and ReadCardResult stays false.
            InputWindow inputWindow = new InputWindow(inputidcard, inputphone, false);
            inputWindow.Owner = this;

            // Stopped so the inactivity check cannot close this window behind the dialog.
            timer.Stop();

            inputWindow.ShowDialog();
            if (inputWindow.DialogResult == true)
            {
                IDCardNumber = inputWindow.IDCardNumber;
                PhoneNumber = inputWindow.PhoneNumber;

                CloseWindow(true);
            }
            else
            {
                // Cancelling counts as a refusal; CloseWindow also cancels the background read.
                CloseWindow(false);
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void cameraBtn_Click(object sender, RoutedEventArgs e)
        {
            // The pending card read is cancelled first, so its continuation ignores whatever it
            // returns.
            if (_cancelAction != null)
            {
                _cancelAction.Invoke();
            }

            System.Drawing.Bitmap bitmap = null;
            try
            {
                // Same set-up as InitilizeFaceWindow, except that no earlier face window is closed
                // first.
                if (CompareModel == 2)
                {
                    string filename = Path.Combine(Path.GetTempPath(), "chinaidcard\\zp.bmp");//现将身份证头像保存为临时文件
                    if (File.Exists(filename))
                    {
                        bitmap = new System.Drawing.Bitmap(filename);
                        facewin = new FaceRecognition(bitmap);
                    }
                    else
                    {
                        nlog.Error($"找不到身份证头像图片");
                        return;
                    }
                }
                else
                {
                    facewin = new FaceRecognition();
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return;
            }
            finally 
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }

            facewin.Owner = this;
            facewin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The timer is paused while the face dialog is open and restarted only if no match
            // comes back.
            timer.Stop();
            facewin.ShowDialog();

            // FaceResult holds the matched face entry, or false when the window was closed without one.
            dynamic face = facewin.FaceResult;
            // A matched entry supplies PersonName and IDCardNumber and closes with true. Otherwise
            // card reading resumes, but WaitingReadCard starts a new read only if the cancelled
            // task has already finished.
            if (face != null && !(face is bool))
            {
                PersonName = face.name;
                IDCardNumber = face.idNo;
                CloseWindow(true);
            }
            else
            {
                timer.Start();
                WaitingReadCard();
            }

        }
        /// <summary>
        /// Closes with false at the first tick after a full 10-second interval with no mouse or
        /// touch press. A press earns only one more interval, because each tick clears isUsing.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!isUsing)
            {
                CloseWindow(false);
            }
            isUsing = false;
        }
        
    }
}
