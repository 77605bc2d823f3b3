/*
 * Digital world-clock face. The constructor fixes the control and its grid to the given pixel
 * size. The Loaded handler applies an optional font and background image, then starts the base
 * timer. ShowClock fills the time, city, date and AM/PM text blocks declared in ClockStyleB.xaml,
 * rewriting them only when the local minute or hour changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Clock
{
    /// <summary>
    /// ClockStyleB.xaml 的交互逻辑
    /// </summary>
    public partial class ClockStyleB : ClockItem
    {

        const float TIME_RADIO = 3f / 8;
        const float M_RADIO = 1f / 8;
        const float City_RADIO = 2.5f / 16;

        /// <summary>
        /// Start at -1 so the first tick always differs from the current time and draws.
        /// </summary>
        private int currMin = -1;
        private int currHour = -1;

        public ClockStyleB(int w, int h)
        {
            this.InitializeComponent();
            panel.Width = w;
            panel.Height = h;
            this.Width = w;
            this.Height = h;
        }

        private void tryCreateDigifaceFont()
        {
            try
            {
                txtTime.FontFamily = new System.Windows.Media.FontFamily("DigifaceWide");
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                tryCreateDigifaceFont();
                // The background image is optional: if sz01.png is not beside the assembly, the
                // grid keeps its default background. OnLoad caching reads the whole file during
                // EndInit, and Freeze makes the bitmap read-only.
                string file = Path.Combine(FileHelper.AssemblyFolder, "sz01.png");
                if (File.Exists(file))
                {
                    BitmapImage bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapimage.UriSource = new Uri(file);
                    bitmapimage.EndInit();
                    bitmapimage.Freeze();
                    ImageBrush bkBrush = new ImageBrush(bitmapimage);
                    panel.Background = bkBrush;
                    bkBrush.Stretch = Stretch.Fill;
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
            // The timer starts before the control is hidden; the first tick, about a second later,
            // makes it visible again.
            OnLoaded();
            this.Visibility = Visibility.Hidden;
        }

        protected override void ShowClock()
        {
            if (this.Visibility == Visibility.Hidden)
            {
                this.Visibility = Visibility.Visible;
            }
            DateTime now = DateTime.Now;
            if (now.Minute != currMin || now.Hour != currHour)
            {
                currMin = now.Minute;
                currHour = now.Hour;
                // Converts to UTC and adds GMT hours; e.g. 02:10 UTC with 5.5 shows 07:40, and an
                // offset of 0 shows UTC.
                TimeZoneInfo currTimeZone = TimeZoneInfo.FindSystemTimeZoneById("UTC");
                now = TimeZoneInfo.ConvertTime(now, currTimeZone);
                now = now.AddHours(GMT);             
                txtCHCity.Text = this.CHCity;
                txtCH.FontStretch = System.Windows.FontStretches.Normal;
                txtENCity.Text = this.ENCity;
                txtTime.Text = now.ToString("HH:mm");
                txtDate.Text = now.ToString("MM-dd-yyyy");
                // The label comes from the converted 24-hour time that txtTime also shows, so
                // 13:05 gets the PM pair and 11:59 the AM pair.
                if (now.Hour >= 12)
                {
                    txtCH.Text = "下午";
                    txtEN.Text = "PM";
                }
                else
                {
                    txtCH.Text = "上午";
                    txtEN.Text = "AM";
                }

            }
        }

        private void ClockItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
