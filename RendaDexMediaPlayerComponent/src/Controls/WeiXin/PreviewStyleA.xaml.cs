/*
 * Animates queued photos dropping into a stack at the bottom of the panel, with print, coin-wait
 * and error overlays on top. On load, the control's size fixes one image slot whose width, height
 * and left edge every later animation uses. InitializeImage keeps the caller's list of file paths
 * and fills or adds stack entries. The first child of Donghua and the first path in
 * receivedImagesList together are the current job, so finishing or timing out removes the bottom
 * image, deletes the first file and slides the rest down one slot. Public actions run through the
 * dispatcher, so they can be called off the UI thread.
 */
using RendaDex.Media.PlayerComponent.Component.Controls.WeiXin;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public partial class PreviewStyleA : BasePreview, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Placeholder image for a loading task; CreateBitmap shows the loading indicator only for
        /// this path.
        /// </summary>
        private string defaultImage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\wx.png");
        private double ImageHeight;
        private double ImageWidth;
        private double ImageLeft;
        private DispatcherTimer dTimer;
        /// <summary>
        /// Seconds left for coin entry. SetTime resets it to 30, and each tick counts it down by
        /// one.
        /// </summary>
        private int leftInputCoinTime = 30;

        /// <summary>
        /// Captured from ActualHeight on load; slot tops are measured upward from it.
        /// </summary>
        private double PanelHeight;

        private List<string> receivedImagesList;

        public PreviewStyleA()
        {
            InitializeComponent();
            this.dTimer = new DispatcherTimer();
            this.dTimer.Interval = TimeSpan.FromMilliseconds(1000);//设置定时间间隔为1秒
            this.dTimer.Tick += new EventHandler(dTimer_Tick);//加载定时处理方法
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Layout needs the control already measured, so these values stay zero until Loaded
            // runs. A tall, narrow panel (height over 4.5 times width) makes images full width at
            // 2:3; otherwise three images fill the height. For 600x1080 the ratio is 1.8, so
            // height is 360, width 240 and left (600-240)/2 = 180.
            this.PanelHeight = this.ActualHeight;
            var actualWidth = this.ActualWidth;
            if (PanelHeight / actualWidth > 4.5)
            {
                ImageWidth = actualWidth;
                ImageHeight = actualWidth * 1.5;
            }
            else
            {
                ImageHeight = PanelHeight / 3;
                ImageWidth = ImageHeight / 1.5;
            }
            this.ImageLeft = (actualWidth - ImageWidth) / 2;
            this.Donghua.Width = this.ActualWidth;
            this.Donghua.Height = this.ActualHeight;

            // The printing and coin overlays cover only the bottom slot, where the current job
            // sits; the error overlay covers the whole panel.
            Coin.Width = Zhezhao.Width = ImageWidth;
            Coin.Height = Zhezhao.Height = ImageHeight;
            Error.Width = this.ActualWidth;
            Error.Height = PanelHeight;
            Canvas.SetLeft(Zhezhao, ImageLeft);
            Canvas.SetTop(Zhezhao, PanelHeight - ImageHeight);
            Canvas.SetLeft(Coin, ImageLeft);
            Canvas.SetTop(Coin, PanelHeight - ImageHeight);
        }

        #region PreviewAction

        /// <summary>
        /// Hides the printing overlay and shows the printer-fault message over the whole panel.
        /// </summary>
        public override void ShowPrintError()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tBox_Error.Text = "打印机故障";
                Zhezhao.Visibility = Visibility.Collapsed;
                Error.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Drops the placeholder onto the top of the stack; InitializeImage later swaps the real
        /// photo into that same child.
        /// </summary>
        public override void AddTaskLoading()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                AddImageDonghua(this.defaultImage, null);
            }));
        }

        /// <summary>
        /// Removes the bottom image and its file, then slides each remaining image from slot i+1 to
        /// slot i, a Top of PanelHeight-(i+2)*ImageHeight moving to PanelHeight-(i+1)*ImageHeight.
        /// With height 1080 and slot 360, the new bottom image moves from 360 to 720.
        /// </summary>
        public override void FinishCurrentTask()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Donghua.Children.Count > 0)
                {
                    this.Donghua.Children.RemoveAt(0);
                    this.Zhezhao.Visibility = Visibility.Hidden;
                    if (receivedImagesList.Count > 0)
                    {
                        DeleteReceivedImages(receivedImagesList[0]);
                    }
                }
                for (int i = 0; i < Donghua.Children.Count; i++)
                {
                    // Children whose Top was never set are not in a slot, so they are not moved.
                    if (!double.IsNaN(Canvas.GetTop(Donghua.Children[i])))
                    {
                        DoubleAnimation topAnimate = new DoubleAnimation();
                        topAnimate.From = PanelHeight - (i + 2) * ImageHeight;
                        topAnimate.To = PanelHeight - (i + 1) * ImageHeight;
                        topAnimate.Duration = new Duration(TimeSpan.FromSeconds(1));
                        // Without a coin acceptor the printing overlay returns when the new bottom
                        // image lands; with one, StartPrintTask shows it.
                        if (i == 0 && !CoinMachine.CoinMachineHelper.IsUseCoinMachine)
                        {
                            topAnimate.Completed += Animation_Completed;
                        }
                        Donghua.Children[i].BeginAnimation(Canvas.TopProperty, topAnimate);
                    }
                }
            }));
        }

        /// <summary>
        /// Only counts down and redraws the label; InputCoinTimeout is what ends the wait.
        /// </summary>
        private void dTimer_Tick(object sender, EventArgs e)
        {
            this.leftInputCoinTime--;
            this.leftTime.Text = string.Format("{0}秒", this.leftInputCoinTime);
        }

        /// <summary>
        /// Resets the countdown to 30 seconds, starts the ticks and shows the coin prompt over the
        /// bottom slot.
        /// </summary>
        public override void InputCoinTask()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetTime();
                dTimer.Start();
                Coin.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Replaces the coin prompt with the printing overlay on the bottom slot.
        /// </summary>
        public override void StartPrintTask()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Zhezhao.Visibility = Visibility.Visible;
                Coin.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Shows the coin-acceptor fault, deletes every queued file and empties the stack. The list
        /// is copied to an array first because each deletion removes an entry from
        /// receivedImagesList while the loop runs.
        /// </summary>
        public override void CoinMachineError()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tBox_Error.Text = "投币机通讯异常\n未能检测到投币机";
                    Error.Visibility = Visibility.Visible;
                    if (this.receivedImagesList != null)
                    {
                        var images = receivedImagesList.ToArray();
                        for (int i = 0; i < images.Length; i++)
                        {
                            DeleteReceivedImages(images[i]);
                        }
                    }
                    this.Donghua.Children.Clear();//面板清空
                }));
            }));
        }

        private void SetTime()
        {
            this.leftTime.Text = "30秒";
            this.leftInputCoinTime = 30;
        }

        /// <summary>
        /// Drops the bottom job. If images remain, the countdown restarts for the next one;
        /// otherwise the coin prompt hides and the timer stops. The rest then slide down one slot,
        /// as in FinishCurrentTask.
        /// </summary>
        public override void InputCoinTimeout()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.Donghua.Children.Count > 0)
                {
                    this.Donghua.Children.RemoveAt(0);
                }
                if (Donghua.Children.Count > 0)
                {
                    SetTime();
                }
                else
                {
                    Coin.Visibility = Visibility.Collapsed;
                    this.dTimer.Stop();
                }
                if (receivedImagesList != null && receivedImagesList.Count > 0)
                {
                    DeleteReceivedImages(receivedImagesList[0]);
                }
                for (int i = 0; i < Donghua.Children.Count; i++)
                {
                    if (!double.IsNaN(Canvas.GetTop(Donghua.Children[i])))
                    {
                        DoubleAnimation topAnimate = new DoubleAnimation();
                        topAnimate.From = PanelHeight - (i + 2) * ImageHeight;
                        topAnimate.To = PanelHeight - (i + 1) * ImageHeight;
                        topAnimate.Duration = new Duration(TimeSpan.FromSeconds(1));
                        Donghua.Children[i].BeginAnimation(Canvas.TopProperty, topAnimate);
                    }
                }
            }));
        }

        /// <summary>
        /// 删除圈中的二维码
        /// </summary>
        /// <param name="fieName"></param>
        private void DeleteReceivedImages(string fieName)
        {
            // Turns forward slashes into backslashes, deletes the image and its companion .hash
            // file, then removes the head of receivedImagesList, so callers pass the first entry.
            // Nothing is removed when the file is already gone, and any IO error is swallowed.
            try
            {
                fieName = fieName.Replace("/", "\\");
                if (File.Exists(fieName))
                {
                    File.Delete(fieName);
                    File.Delete(fieName + ".hash");
                    receivedImagesList.RemoveAt(0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 初始化预览图层
        /// </summary>
        /// <param name="images"></param>
        public override void InitializeImage(IList<string> images)
        {
            // Keeps a reference to the caller's list, which later deletions shrink. The argument
            // must be a List<string>, or the cast throws.
            this.receivedImagesList = (List<string>)images;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Existing children, such as loading placeholders, get path i swapped into child i
                // in place. Only paths beyond the current count are added as new dropping images.
                var current = this.Donghua.Children.Count;
                for (int i = 0; i < current; i++)
                {
                    var item = this.Donghua.Children[i] as ImageControl;
                    if (images.Count > i)
                    {
                        item.SetImageSource(CreateBitmap(images[i], item));
                        if (i == 0)
                        {
                            // Without a coin acceptor the first image already counts as printing,
                            // so its overlay appears at once.
                            if (!CoinMachine.CoinMachineHelper.IsUseCoinMachine)
                            {
                                this.Zhezhao.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                for (int i = current; i < images.Count; i++)
                {
                    EventHandler completed = null;

                    // When the stack was empty, the first new image shows the printing overlay
                    // once its drop finishes.
                    if (current == 0 && i == 0)
                    {
                        completed = new EventHandler(Animation_Completed);
                    }

                    AddImageDonghua(images[i], completed);
                }
            }));
        }

        #endregion

        /// <summary>
        /// 添加动画以及设计定位
        /// </summary>
        /// <param name="image"></param>
        private void AddImageDonghua(string image, EventHandler Completed)
        {
            // The new image takes the slot above the current top, so its target Top is
            // PanelHeight-(count+1)*ImageHeight. With two images, height 1080 and slot 360, it
            // falls from -360 to 0. Bounce easing lets it settle with two rebounds over two
            // seconds.
            var nextIndex = this.Donghua.Children.Count;

            DoubleAnimation cavasAnimate = new DoubleAnimation();
            cavasAnimate.From = 0 - ImageHeight;
            cavasAnimate.To = PanelHeight - (nextIndex + 1) * ImageHeight;
            cavasAnimate.Duration = new Duration(TimeSpan.FromSeconds(2));
            cavasAnimate.AccelerationRatio = 0.2;
            cavasAnimate.DecelerationRatio = 0.2;
            var ease = new BounceEase();
            ease.EasingMode = EasingMode.EaseOut;
            ease.Bounces = 2;
            ease.Bounciness = 5;
            cavasAnimate.EasingFunction = ease;
            if (Completed != null)
            {
                cavasAnimate.Completed += Completed;
            }
            var imageControl = new ImageControl();
            imageControl.SetImageSource(CreateBitmap(image, imageControl));

            imageControl.Width = ImageWidth;
            imageControl.Height = ImageHeight;
            Canvas.SetLeft(imageControl, ImageLeft);
            Canvas.SetTop(imageControl, cavasAnimate.To.Value);
            imageControl.SetImageStretch(Stretch.Fill);
            this.Donghua.Children.Add(imageControl);
            imageControl.BeginAnimation(Canvas.TopProperty, cavasAnimate);
        }

        private void Animation_Completed(object sender, EventArgs e)
        {
            Zhezhao.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Decodes through a PNG memory stream, so the Bitmap, and with it the lock on the file,
        /// can be released before returning; DeleteReceivedImages can then remove the file. A
        /// missing or unreadable file yields null.
        /// </summary>
        private ImageSource CreateBitmap(string path, ImageControl img)
        {
            ImageSource imgSource = null;
            if (path != defaultImage)
            {
                img.SetLoadingVisibility(Visibility.Collapsed);
            }
            else
            {
                img.SetLoadingVisibility(Visibility.Visible);
            }
            if (File.Exists(path))
            {
                Bitmap bitmap = null;
                try
                {
                    bitmap = new Bitmap(path);
                    MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms, ImageFormat.Png);
                    ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
                    imgSource = (ImageSource)imageSourceConverter.ConvertFrom(ms);
                }
                catch
                {
                    imgSource = null;
                }
                finally
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
            }
            return imgSource;
        }
    }
}
