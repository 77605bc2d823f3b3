/*
 * Shows queue numbers fetched from a web endpoint in a borderless, non-interactive ListBox, and
 * scrolls them continuously with a storyboard when they overflow the control. Prepare reads the
 * element's settings, does a first synchronous fetch and styles the list. Play starts the scroll
 * once the list is loaded and starts a timer. Each tick refetches on a worker thread and rebuilds
 * the scroll only when the list has changed. Pause, Stop and Release halt the timer, and Release
 * also tears down the animation.
 */
using Newtonsoft.Json.Linq;
using RendaDex.Media.Constant;
using RendaDex.Media.NetWork;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Queue
{
    [Description("overnumber")]
    public class OverNumber : Implements.BaseElementView
    {
        /// <summary>
        /// Format slots: {0} is WebUrl and {1} is WinNumber, both filled in GetQueuePass.
        /// </summary>
        private static readonly string queuepass_api = "{0}/sw.aspx?responderId=queuerecord&action=getrecordgh&winnumber={1}";

        // 引用服务器接口地址
        public string WebUrl { get; set; }

        /// <summary>
        /// 窗口号
        /// </summary>
        public string WinNumber { get; set; }

        /// <summary>
        /// 字体颜色
        /// </summary>  
        public System.Windows.Media.Color Foreground { get; set; }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public System.Windows.Media.Color Background { get; set; }

        public int FontSize { get; set; }

        /// <summary>
        /// 字体加粗
        /// </summary>  
        public bool IsBold { get; set; }

        /// <summary>
        /// 字体倾斜
        /// </summary>
        public bool IsItalic { get; set; }

        /// <summary>
        /// 是否选中字体下划线
        /// </summary>
        public bool IsUnderLine { get; set; }

        /// <summary>
        /// 是否选中字体删除线
        /// </summary>
        public bool Strikeout { get; set; }

        /// <summary>
        /// 背景是否为透明
        /// </summary>
        public bool IsTransparent { get; set; }

        /// <summary>
        /// 字体
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// 滚动方式
        /// </summary>
        public string MoveDirection { get; set; }

        /// <summary>
        /// 刷新时间 默认1S
        /// </summary>
        public int RefreshInterval { get; set; }

        /// <summary>
        /// 滚动速度
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// 显示时间，多少分钟内的过号
        /// </summary>
        public int OverNumberShowtime { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }

        /// <summary>
        /// ScrollViewer's own HorizontalOffset is read-only, so a storyboard cannot animate it.
        /// This attached property is animated instead, and its change callback moves the
        /// ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(OverNumber), new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));
        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        /// <summary>
        /// Applies the animated value to the ScrollViewer it is attached to. On any other object
        /// the value is stored but has no effect.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Vertical counterpart of HorizontalOffsetProperty, used for the "tb" and "bt" directions.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(OverNumber), new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));
        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);

        }

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// One storyboard is reused for every PlayText run. It is stopped and emptied before each
        /// rebuild so that only one scroll animation drives the viewer.
        /// </summary>
        private Storyboard storyboard = new Storyboard();
        HttpClient client = new HttpClient();
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Last list shown. The timer compares each new fetch with it to skip needless rebuilds.
        /// </summary>
        List<string> textList;
        ListBox itemsControl;
        public OverNumber()
        {
            itemsControl = new ListBox();
            // Hit testing is off so the list cannot be clicked, selected or scrolled by the user.
            itemsControl.IsHitTestVisible = false;
            this.Children.Add(itemsControl);

            // The timer is stopped while a fetch is in flight, so slow requests never overlap. It
            // is restarted only if the element is still PLAYING; otherwise it stays stopped until
            // Play starts it again.
            timer.Tick += async (s, e) =>
            {
                timer.Stop();
                List<string> list = null;
                try
                {
                    // The request runs on the thread pool so the UI thread is not blocked.
                    // Execution then resumes on the dispatcher, where the ListBox can be touched.
                    list = await Task.Run(() => GetQueuePass());
                }
                catch (Exception ex)
                {
                    LogManger.log.Error(ex);
                }
                if (CurrentState != Implements.PlayState.PLAYING)
                {
                    return;
                }
                timer.Start();
                // A failed fetch leaves list null and keeps the current display. An identical
                // sequence also skips the rebuild, so the running scroll is not restarted every
                // interval.
                if (list == null || (textList != null && list.SequenceEqual(textList)))
                {
                    return;
                }
                textList = list;
                PlayText(itemsControl, null);
            };
        }

        /// <summary>
        /// Takes the element settings from the first item. Any missing or malformed fontsize,
        /// speed, datarefreshtime, overnumbershowtime or boolean flag makes the Parse calls throw.
        /// </summary>
        public override void Prepare()
        {
            var data = this.element.ElementData;
            var item = data.Items[0];

            WebUrl = data["url"];
            WinNumber = data["groupID"];
            FontSize = int.Parse(item["fontsize"]);
            IsBold = bool.Parse(item["bold"]);
            IsItalic = bool.Parse(item["italic"]);
            IsUnderLine = bool.Parse(item["underline"]);
            FontFamily = new System.Windows.Media.FontFamily(item["font"]);
            Strikeout = bool.Parse(item["strikeout"]);
            IsTransparent = bool.Parse(item["transparent"]);
            MoveDirection = item["movedirection"];
            Speed = int.Parse(item["speed"]);
            RefreshInterval = int.Parse(item["datarefreshtime"]);
            // Keeps the timer interval at one second or more; 0 or a negative value becomes 1.
            if (RefreshInterval < 1)
            {
                RefreshInterval = 1;
            }
            OverNumberShowtime = int.Parse(item["overnumbershowtime"]);
            // WinNumber must be set before the first fetch below, because GetQueuePass puts it in
            // the URL.
            if (string.IsNullOrEmpty(WinNumber))
            {
                WinNumber = "1";
            }

            // First fetch runs synchronously on the calling thread, so the list has content before
            // Play.
            textList = GetQueuePass();

            // The colour is an integer in 0xRRGGBB layout. If it does not parse, it defaults to
            // 0xFF0000 (r = 255, g = 0, b = 0).
            int forecolor;
            if (!int.TryParse(item["forecolor"], out forecolor))
            {
                forecolor = 0xFF0000;
            }
            // Values above 0xFFFFFF are clamped to white. For example, 0x1000000 becomes 0xFFFFFF,
            // which gives r = g = b = 255.
            if (forecolor > 0xFFFFFF)
            {
                forecolor = 0xFFFFFF;
            }

            // The bytes are split by mask and shift. For example, 65280 (0x00FF00) gives r = 0, g
            // = 255, b = 0.
            byte r = (byte)((forecolor & 0xFF0000) >> 16);
            byte g = (byte)((forecolor & 0xFF00) >> 8);
            byte b = (byte)(forecolor & 0xFF);

            Foreground = System.Windows.Media.Color.FromRgb(r, g, b);

            if (IsTransparent)
            {
                Background = System.Windows.Media.Colors.Transparent;
            }
            else
            {
                // Parsed as long, with the same 0xRRGGBB layout. Only the low 24 bits are used,
                // and a parse failure gives black (0).
                long backcolor;
                if (!long.TryParse(item["backcolor"], out backcolor))
                {
                    backcolor = 0;
                }

                r = (byte)((backcolor & 0xFF0000) >> 16);
                g = (byte)((backcolor & 0xFF00) >> 8);
                b = (byte)(backcolor & 0xFF);

                Background = System.Windows.Media.Color.FromRgb(r, g, b);
            }

            itemsControl.ItemsSource = textList;
            itemsControl.Foreground = new System.Windows.Media.SolidColorBrush(Foreground);
            itemsControl.Background = new System.Windows.Media.SolidColorBrush(Background);
            itemsControl.FontFamily = FontFamily;
            itemsControl.FontSize = FontSize;
            itemsControl.FontWeight = IsBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            itemsControl.FontStyle = IsItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            itemsControl.BorderThickness = new System.Windows.Thickness(0);

            // The item style is built from XAML at run time. It centres each item's content and
            // puts a 10 by 5 margin around it.
            using (var sr = new System.IO.StringReader(@"
<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType=""ListBoxItem"">
    <Setter Property = ""HorizontalContentAlignment"" Value = ""Center"" />
    <Setter Property = ""Margin"" Value = ""10,5"" />
</Style > "))
            {
                using (var xtr = new System.Xml.XmlTextReader(sr))
                {
                    var style = System.Windows.Markup.XamlReader.Load(xtr) as System.Windows.Style;

                    itemsControl.ItemContainerStyle = style;
                }
            }

            ScrollViewer.SetHorizontalScrollBarVisibility(itemsControl, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(itemsControl, ScrollBarVisibility.Hidden);
            // Turning off content scrolling makes the viewer scroll in pixels rather than whole
            // items. The extent and offset values used by PlayText depend on this.
            ScrollViewer.SetCanContentScroll(itemsControl, false);

            timer.Interval = TimeSpan.FromSeconds(RefreshInterval);

            base.Prepare();
        }

        /// <summary>
        /// If the list is not yet in the visual tree, there is no ScrollViewer to animate. Playback
        /// then waits for Loaded, and PlayText unsubscribes itself.
        /// </summary>
        public override void Play()
        {
            base.Play();
            if (!itemsControl.IsLoaded)
            {
                itemsControl.Loaded += PlayText;
            }
            else
            {
                PlayText(itemsControl, null);
            }

            timer.Start();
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
        }

        public override void Release()
        {
            base.Release();
            timer.Stop();
            storyboard.Stop();
            storyboard.Children.Clear();
            storyboard.ClearValue(Storyboard.TargetPropertyProperty);
            storyboard.ClearValue(Storyboard.TargetProperty);
            itemsControl.ItemsSource = null;
        }

        /// <summary>
        /// Rebuilds the scrolling display from textList. It is called from Loaded, from Play and
        /// from the timer, always with itemsControl as sender. Removing the handler when it is not
        /// subscribed does nothing.
        /// </summary>
        void PlayText(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= PlayText;
            itemsControl.ItemsSource = textList;

            // With no numbers, the empty list is bound and no animation is started.
            if (textList == null || textList.Count <= 0)
            {
                return;
            }

            var frameworkElement = this.itemsControl;
            // Forces layout so that the template's ScrollViewer exists and its extent reflects the
            // current items.
            frameworkElement.UpdateLayout();
            var scrollView = FindVisualChild<ScrollViewer>(frameworkElement);

            // When the content fits inside the control in both directions, no scroll is needed and
            // the plain list bound above stays visible.
            if (scrollView == null
                || (scrollView.ExtentHeight < scrollView.ActualHeight && scrollView.ExtentWidth < scrollView.ActualWidth))
            {
                return;
            }

            //停掉动画
            this.storyboard.Stop();
            this.storyboard.Children.Clear();
            this.storyboard.ClearValue(Storyboard.TargetPropertyProperty);

            var frameworkElementWidth = frameworkElement.ActualWidth;
            var frameworkElementHeight = frameworkElement.ActualHeight;

            // Blank items the size of the whole control go before and after the numbers. Scrolling
            // therefore starts and ends on an empty view instead of with text at the edge.
            TextBlock txtTop = new TextBlock()
            {
                Width = frameworkElementWidth,
                Height = frameworkElementHeight,
                Text = "    "
            };

            TextBlock txtBottom = new TextBlock()
            {
                Width = frameworkElementWidth,
                Height = frameworkElementHeight,
                Text = "    "
            };

            List<object> itemList = new List<object>(textList.Count + 2);
            TextDecorationCollection txtDecoration = null;
            // Only one decoration is applied. Underline wins when both underline and strikeout are
            // set.
            if (IsUnderLine)
            {
                txtDecoration = TextDecorations.Underline;
            }
            else if (Strikeout)
            {
                txtDecoration = TextDecorations.Strikethrough;
            }
            foreach (var item in textList)
            {
                TextBlock txt = new TextBlock();
                txt.Text = item;
                txt.TextDecorations = txtDecoration;

                itemList.Add(txt);
            }

            itemList.Insert(0, txtTop);
            itemList.Add(txtBottom);

            // From here on the ListBox holds TextBlocks, so the decorations appear. textList
            // itself stays as plain strings for the timer's comparison.
            frameworkElement.ItemsSource = itemList;

            var doubleAnimation = new DoubleAnimation();
            PropertyPath propertyPath = null;

            double from = 0;
            double to = 0;
            double distance = 0;

            switch (MoveDirection)
            {
                // The items are laid out in a row, and the offset runs from 0 up to the maximum
                // horizontal offset, which is the extent width minus the control width.
                case "rl":
                    propertyPath = new PropertyPath(HorizontalOffsetProperty);

                    var rightToLeftPanel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                    rightToLeftPanel.SetValue(VirtualizingStackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
                    var rightToLeftItemsPanel = new ItemsPanelTemplate();
                    rightToLeftItemsPanel.VisualTree = rightToLeftPanel;
                    rightToLeftItemsPanel.Seal();
                    frameworkElement.ItemsPanel = rightToLeftItemsPanel;

                    // Layout is run again after the panel swap so that ExtentWidth reflects the
                    // horizontal row before it is read.
                    frameworkElement.UpdateLayout();
                    to = distance = scrollView.ExtentWidth - frameworkElementWidth;
                    break;

                // Same horizontal row as "rl", but the offset runs from the maximum back to 0.
                case "lr":
                    //横向排版
                    var horizontalPanel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                    horizontalPanel.SetValue(VirtualizingStackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
                    var horizontalItemsPanel = new ItemsPanelTemplate();
                    horizontalItemsPanel.VisualTree = horizontalPanel;
                    horizontalItemsPanel.Seal();
                    frameworkElement.ItemsPanel = horizontalItemsPanel;

                    frameworkElement.UpdateLayout();
                    propertyPath = new PropertyPath(HorizontalOffsetProperty);

                    distance = from = scrollView.ExtentWidth - frameworkElementWidth;
                    to = 0;
                    break;

                // Uses the ListBox's existing panel. The offset starts at extent height minus
                // control height and animates to 0.
                case "tb":
                    propertyPath = new PropertyPath(VerticalOffsetProperty);
                    frameworkElement.UpdateLayout();
                    from = scrollView.ExtentHeight - frameworkElementHeight;

                    distance = from;
                    break;

                // The offset runs from 0 to extent height minus viewport height.
                case "bt":
                    propertyPath = new PropertyPath(VerticalOffsetProperty);
                    frameworkElement.UpdateLayout();
                    distance = scrollView.ExtentHeight - scrollView.ViewportHeight;
                    to = distance;
                    break;

                // An unrecognised direction shows the plain strings with no animation.
                default:
                    frameworkElement.ItemsSource = textList;
                    frameworkElement.UpdateLayout();

                    return;
            }

            // The duration in seconds is distance divided by 100, with a floor of 2. For example,
            // 1500 px takes 15 s, and 120 px gives 1.2, which is raised to 2 s.
            double duration = distance / 100;
            if (duration < 2)
            {
                duration = 2;
            }

            doubleAnimation.From = from;
            doubleAnimation.To = to;
            doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            doubleAnimation.AutoReverse = false;
            // The animation jumps back to From and repeats for as long as the storyboard runs.
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            storyboard.Children.Add(doubleAnimation);
            // Setting the target object directly is what binds the animation to this ScrollViewer.
            Storyboard.SetTarget(doubleAnimation, scrollView);
            Storyboard.SetTargetName(doubleAnimation, scrollView.Name);
            Storyboard.SetTargetProperty(doubleAnimation, propertyPath);

            storyboard.Begin();
        }

        /// <summary>
        /// Returns the queue numbers whose createTime is within OverNumberShowtime minutes of now.
        /// An empty response, or a "first" flag other than a case-insensitive "true", gives an
        /// empty list.
        /// </summary>
        private List<string> GetQueuePass()
        {
            List<string> list = new List<string>();

            string api = string.Format(queuepass_api, WebUrl, WinNumber);
            // HttpClient here is the project's own type from RendaDex.Media.NetWork, and its Get
            // returns the body as a string. Exceptions propagate to the caller: the timer logs
            // them, while in Prepare they reach Prepare's caller.
            var response = client.Get(api, 300000, null);
            if (!string.IsNullOrEmpty(response))
            {
                var jobj = JObject.Parse(response);
                var first = jobj["first"];
                if (first != null && first.ToString().ToLower() == "true")
                {
                    var second = jobj["second"] as JArray;
                    foreach (var record in second)
                    {
                        DateTime createTime;
                        if (DateTime.TryParse(record["createTime"].ToString(), out createTime))
                        {
                            // Records with an unparsable createTime are skipped. A createTime
                            // later than now gives negative minutes and is kept.
                            if ((DateTime.Now - createTime).TotalMinutes <= OverNumberShowtime)
                            {
                                list.Add(record["queue"].ToString());
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it. It returns the
        /// first match in visual-tree order, or null when there is none or obj is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                        return (T)child;

                    var childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}
