/*
 * Shows text taken from a local RSS XML file and animates it as a horizontal marquee, a vertical
 * scroll or a static screen. Prepare takes the element data and hides the control. Play builds a
 * status entry for each item and then either resumes the paused storyboard or starts PlayText at
 * index 0. PlayText marks the current item as playing, then LoadText fills the text and font,
 * LoadColor sets the brushes and LoadStoryboard builds and starts the animation for the item's
 * movedirection. When an animation completes, storyboard_Completed moves to the next item
 * cyclically and reports completion each time the index wraps to 0. GetStatus exposes the status
 * entries.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RendaDex.Media.Model.Other;
using System.IO;
using System.Xml;
using System.Text;

/*
 * - 基于BaseElementView的RSS播放器控件
 * 
 * */

namespace RendaDex.Media.PlayerComponent.Component.Text
{
    [Description("Rss")]
    public class RssPlayer : Implements.BaseElementView, Core.IStatusable
    {
        /// <summary>
        /// This is set in Prepare, and Play and PlayText read it, so Prepare has to run before
        /// Play.
        /// </summary>
        private Model.ProgramData.ElementData data;

        /// <summary>
        /// txtBlock对象。
        /// </summary>
        private System.Windows.Controls.TextBlock txtBlock;

        /// <summary>
        /// scrollViewer对象。
        /// </summary>
        private System.Windows.Controls.ScrollViewer scroll;

        /// <summary>
        /// 当前播放状态。
        /// </summary>
        private ElementStatus CurrentStatus;

        /// <summary>
        /// 当前播放小项的id。
        /// </summary>
        private string CurrentPlayItem;

        /// <summary>
        /// mainCanvas对象。
        /// </summary>
        private Canvas mainCanvas;

        /// <summary>
        /// storyboard对象。
        /// </summary>
        private Storyboard storyboard;

        /// <summary>
        /// 当前文本小项的索引。
        /// </summary>
        private int CurrentIndex = 0;

        //文本按RL翻转时各个对应的括号
        private char[][] LeftChar = new char[][]{
                new char[]{'[','(','{','<','“','【'},
                new char[]{']',')','}','>','”','】'}
            };

        /// <summary>
        /// The tree is ScrollViewer, then Canvas, then TextBlock. The Canvas lets the horizontal
        /// animation drive Canvas.Left on the TextBlock.
        /// </summary>
        public RssPlayer()
        {
            // This raises the priority of whichever thread constructs the control, not just this
            // object's work.
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
            txtBlock = new System.Windows.Controls.TextBlock();
            mainCanvas = new Canvas();
            mainCanvas.Children.Add(txtBlock);
            scroll = new ScrollViewer();
            scroll.Content = mainCanvas;
            IsHitTestVisible = false;
            this.Children.Add(scroll);
        }
        public override void Prepare()
        {
            //获取播放数据并修改视图的一些属性
            data = element.ElementData;
            Panel.SetZIndex(this, Core.ElementZIndex.TopMask);
            // The control stays hidden until Play makes it visible.
            Visibility = Visibility.Hidden;
            base.Prepare();
        }

        public override void Play()
        {
            //按照索引播放文本
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // With no items, only completion is reported, queued on the dispatcher. No status
                // is built and visibility is not changed.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }
            // The status list is rebuilt on every Play call, before the state checks, so every
            // item starts out as WAITING here.
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (Model.ProgramData.ItemData d in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = d["id"],
                    Src = d["content"],
                    Status = "WAITING"
                });
            }
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                return;
            }
            if (CurrentState == Implements.PlayState.PAUSED)
            {
                // A resume continues the paused animation, and CurrentIndex is left where it was.
                storyboard.Resume();
            }
            else
            {
                CurrentIndex = 0;
                PlayText();
            }
            Visibility = Visibility.Visible;
            base.Play();
        }

        public override void Pause()
        {
            //暂停播放
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                if (storyboard != null)
                {
                    storyboard.Pause();
                }
                base.Pause();
            }
        }

        public override void Stop()
        {
            //停止播放
            ResetPlayStatus(ref CurrentStatus);
            // In any other state, only the status reset above takes effect.
            if ((CurrentState == Implements.PlayState.PLAYING) || (CurrentState == Implements.PlayState.PAUSED))
            {
                if (storyboard != null)
                {
                    storyboard.Stop();
                }
                Visibility = Visibility.Hidden;
                base.Stop();
            }
        }

        public override void Release()
        {
            //资源释放
            if (storyboard != null)
            {
                // Release stops the animation whatever the current state.
                storyboard.Stop();
            }
            Visibility = Visibility.Hidden;
            base.Release();
        }

        /// <summary>
        /// 播放文本。
        /// </summary>
        private void PlayText()
        {
            //播放本组中的所有文本小项
            if ((data.Items == null) || (data.Items.Count == 0))
            {
                return;
            }
            // CurrentIndex must be in range here. Play sets it to 0, and storyboard_Completed
            // keeps it modulo the item count.
            Model.ProgramData.ItemData item = data.Items[CurrentIndex];
            // The previous item goes back to WAITING and the new one becomes PLAYING. If both have
            // the same ID, the second check runs last, so the item ends up PLAYING.
            foreach (ElementItemStatus eleStaus in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (eleStaus.ID == CurrentPlayItem)
                {
                    eleStaus.Status = "WAITING";
                }
                if (eleStaus.ID == item["id"])
                {
                    eleStaus.Status = "PLAYING";
                }
            }
            CurrentPlayItem = item["id"];
            //获取rss的一序列参数设置，设置播放状态
            LoadText(item);
            LoadColor(item);
            this.LoadStoryboard(item);
        }

        /// <summary>
        /// 加载文本素材。
        /// </summary>
        /// <param name="item">素材的相关属性值。</param>
        private void LoadText(Model.ProgramData.ItemData item)
        {
            //判断字体样式
            double fontsize = 0;
            // A failed parse leaves the default value, so missing style keys give size 0 and no
            // bold, underline, strikeout or italic.
            double.TryParse(item["fontsize"], out fontsize);
            txtBlock.FontSize = fontsize;
            bool bold = false;
            bool.TryParse(item["bold"], out bold);
            bool underline = false;
            bool.TryParse(item["underline"], out underline);
            bool strikeout = false;
            bool.TryParse(item["strikeout"], out strikeout);
            bool italic = false;
            bool.TryParse(item["italic"], out italic);

            //设置文本样式
            System.Collections.Generic.List<TextDecoration> textDecorations = new System.Collections.Generic.List<TextDecoration>();
            if (strikeout)
            {
                foreach (TextDecoration textDecoration in TextDecorations.Strikethrough)
                {
                    textDecorations.Add(textDecoration);
                }
            }
            if (underline)
            {
                foreach (TextDecoration textDecoration in TextDecorations.Underline)
                {
                    textDecorations.Add(textDecoration);
                }
            }
            txtBlock.TextDecorations = new TextDecorationCollection(textDecorations);
            txtBlock.FontStyle = italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            txtBlock.FontWeight = bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;


            //通过读取本地Rss xml 里的NameText 与播放列表的CatItemBh进行匹配显示相应的内容
            string strRss = item["content"];

            // The main file is read first. The copy under new keeps the last file that read
            // successfully, for use as a fallback.
            string rssPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp\\list\\RSS.xml");
            string rssCopyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp\\list\\new\\RSS.xml");

            

            // After a successful read, the copy is refreshed. Any exception in this block,
            // including a failed copy, falls back to reading the copy, and an exception there
            // propagates out of LoadText.
            try
            {
                ReadXml(rssPath, strRss);
                Directory.CreateDirectory(Path.GetDirectoryName(rssCopyPath));
                File.Copy(rssPath, rssCopyPath, true);
            }
            catch
            {
                ReadXml(rssCopyPath, strRss);
            }
        }

        /// <summary>
        /// Each PP_item whose rssname child (name compared case-insensitively) exactly equals the
        /// item content adds the text of all of its rssvalue children, with "!@#" replaced by a
        /// space. Several matching items are joined with no separator.
        /// </summary>
        void ReadXml(string xmlpath, string strRss)
        {
            StringBuilder strXml = new StringBuilder();
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws if the file is missing or malformed, and LoadText catches that for the
            // main path.
            xmlDoc.Load(xmlpath);

            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("PP_item");

            if (xmlDoc.HasChildNodes)
            {
                //从xml节点添加文字
                foreach (XmlNode node in nodeList)
                {
                    if (node.HasChildNodes)
                    {
                        bool matched = false;
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (child.Name.ToLower() == "rssname" && child.InnerText == strRss)
                            {
                                matched = true;
                            }
                        }
                        if (matched)
                        {
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (child.Name.ToLower() == "rssvalue")
                                {
                                    strXml.Append(child.InnerText.Replace("!@#", " "));
                                }
                            }
                        }
                    }
                    // The text is assigned inside the loop, so with no PP_item nodes it keeps the
                    // previous item's text. With nodes but no match, it becomes empty.
                    txtBlock.Text = strXml.ToString();
                }
            }
        }

        /// <summary>
        /// 加载字体颜色以及背景色。
        /// </summary>
        /// <param name="item">素材的相关属性值。</param>
        private void LoadColor(Model.ProgramData.ItemData item)
        {
            //设置字体颜色
            int color = 0xff0000;
            // The colour is an integer 0xRRGGBB, and red is the default when it doesn't parse. For
            // example, 65280 gives R = 65280 >> 16 = 0, G = (65280 & 0xff00) >> 8 = 255 and B =
            // (byte)65280 = 0, which is green; bits above 24 are dropped by the byte casts.
            if (!int.TryParse(item["forecolor"], out color)) color = 0xff0000;
            System.Windows.Media.Color foreColor = System.Windows.Media.Color.FromRgb((byte)(color >> 0x10), (byte)((color & 0xff00) >> 8), (byte)color);
            txtBlock.Foreground = new SolidColorBrush(foreColor);


            //设置背景色，透明时背景色设置为黑色，再设置透明度，不透明时直接设置背景色
            bool transparency = false;
            // The transparent flag wins over backcolor. If backcolor doesn't parse, it becomes 0,
            // which is black.
            bool.TryParse(item["transparent"], out transparency);
            if (transparency)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                int bakcolor = 0;
                int.TryParse(item["backcolor"], out bakcolor);
                System.Windows.Media.Color backColor = System.Windows.Media.Color.FromRgb((byte)(bakcolor >> 0x10), (byte)((bakcolor & 0xff00) >> 8), (byte)bakcolor);
                this.Background = new SolidColorBrush(backColor);
            }
        }

        /// <summary>
        /// 加载文本动画。
        /// </summary>
        /// <param name="item">素材的相关属性值。</param>
        private void LoadStoryboard(Model.ProgramData.ItemData item)
        {
            //根据lr,rl,bt,tb,s来判断播放方式，计算速度，及播放次数
            storyboard = new Storyboard();
            // The vertical modes animate this TranslateTransform, so it must be in place before
            // their property paths resolve.
            txtBlock.RenderTransform = new TranslateTransform();
            double dur = 0;
            int speed = 0;
            int.TryParse(item["speed"], out speed);
            string movedirection = item["movedirection"];
            switch (movedirection)
            {
                // The horizontal modes move Canvas.Left along a path. An ArcSegment with zero size
                // is drawn as a straight line from point1 to point2.
                case "lr":
                case "rl":
                    //水平方向的滚动
                    DoubleAnimationUsingPath horizontalAnimation = new DoubleAnimationUsingPath()
                    {
                        Source = PathAnimationSource.X
                    };
                    PathGeometry source = new PathGeometry();
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.IsClosed = false;
                    // Newlines are removed so the text is one line, and the measured width is the
                    // full travel width.
                    txtBlock.Text = txtBlock.Text.Replace("\n", "");
                    Point point1, point2;
                    double textWidth = MeasureTextWidth(txtBlock.Text, txtBlock.FontSize, txtBlock.FontFamily.Source);
                    if (movedirection == "lr")
                    {
                        // lr mirrors the text and runs from the left edge until the whole text has
                        // passed the right edge.
                        txtBlock.Text = SortTextByRL(txtBlock.Text);
                        point1 = new Point(0, 0);
                        point2 = new Point(element.width + textWidth, 0);
                    }
                    else
                    {
                        // rl starts at the right edge and ends once the text is fully past the
                        // left edge.
                        point1 = new Point(element.width, 0);
                        point2 = new Point(0 - textWidth, 0);
                    }
                    this.scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    this.scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    // The rate is speed * 30 + 100 pixels per second. For example, width 800, text
                    // width 400 and speed 2 give 1200 / 160 = 7.5 seconds.
                    dur = (element.width + textWidth) / (speed * 30 + 100);
                    horizontalAnimation.Duration = new Duration(TimeSpan.FromSeconds(dur));
                    pathFigure.StartPoint = point1;
                    pathFigure.Segments.Add(new ArcSegment
                    {
                        Point = point2,
                        Size = new Size(0, 0),
                        IsSmoothJoin = true,
                        SweepDirection = SweepDirection.Counterclockwise
                    });
                    source.Figures.Add(pathFigure);
                    horizontalAnimation.PathGeometry = source;
                    int htimes = 0;
                    // The repeat count comes from times, and a failed parse gives 0.
                    int.TryParse(item["times"], out htimes);
                    storyboard.RepeatBehavior = new RepeatBehavior(htimes);
                    Storyboard.SetTarget(horizontalAnimation, txtBlock);
                    Storyboard.SetTargetProperty(horizontalAnimation, new PropertyPath(Canvas.LeftProperty));
                    storyboard.Children.Add(horizontalAnimation);
                    storyboard.Completed += storyboard_Completed;
                    break;

                case "bt":
                case "tb":
                case "s":
                    //进行上下滚动和显示
                    DoubleAnimation verticalAnimation = new DoubleAnimation();

                    double from = 0;
                    double to = 0;
                    int.TryParse(item["speed"], out speed);
                    Storyboard.SetTarget(verticalAnimation, txtBlock);
                    // The indices in the path strings refer to this array: (0) is RenderTransform,
                    // (1) is TranslateTransform.X and (2) is TranslateTransform.Y.
                    DependencyProperty[] propertyChain = new DependencyProperty[]{ UserControl.RenderTransformProperty,
                            TranslateTransform.XProperty,TranslateTransform.YProperty };
                    switch (movedirection)
                    {
                        case "bt":
                        case "tb":
                            // tb reverses the line order and moves the text from just above the
                            // top to the bottom. bt moves it from the bottom until it is fully
                            // above the top.
                            double textHeight = MeasureTextHeight(txtBlock.Text, txtBlock.FontSize, txtBlock.FontFamily.Source);
                            if (movedirection == "tb")
                            {
                                txtBlock.Text = SortTextByBT(txtBlock.Text);
                                from = -textHeight;
                                to = element.height;
                            }
                            else
                            {
                                from = element.height;
                                to = -textHeight;
                            }
                            this.scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            this.scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath("(0).(2)", propertyChain));

                            // The rate is speed * 5 + 10 pixels per second. For example, height
                            // 300, text height 100 and speed 2 give 400 / 20 = 20 seconds.
                            dur = (element.height + textHeight) / (speed * 5 + 10);
                            break;

                        case "s":
                            //进行逐屏播放
                            this.scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            this.scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            // For "s", from and to both stay 0, so X doesn't move and the text
                            // simply holds for len seconds, or 1 second when len is missing or not
                            // positive.
                            Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath("(0).(1)", propertyChain));
                            if (!double.TryParse(item["len"], out dur) || dur <= 0) dur = 1;
                            break;

                    }
                    verticalAnimation.From = from;
                    verticalAnimation.To = to;

                    verticalAnimation.Duration = TimeSpan.FromSeconds(dur);
                    storyboard.Children.Add(verticalAnimation);
                    int utimes = 0;
                    int.TryParse(item["times"], out utimes);
                    storyboard.RepeatBehavior = new RepeatBehavior(utimes);
                    storyboard.Completed += storyboard_Completed;
                    storyboard.Begin();
                    break;

            }
            // For a movedirection not listed above, the storyboard has no children and no
            // Completed handler, so storyboard_Completed is not called for that item.
            storyboard.Begin();
        }

        /// <summary>
        /// 动画播放完毕后调用此函数。
        /// </summary>
        /// <param name="sender">storyboard对象。</param>
        /// <param name="e">事件选项。</param>
        private void storyboard_Completed(object sender, EventArgs e)
        {
            //切换到下一小项，整组播放完毕时通知完成，否则继续播放
            CurrentIndex = ++CurrentIndex % data.Items.Count;
            bool finished = false;
            if (CurrentIndex == 0)
            {
                finished = element.OnComplate();
            }
            if (!finished)
            {
                // With a single item, the existing storyboard is restarted without reloading the
                // text, colours or XML.
                if (data.Items.Count > 1 || storyboard == null)
                {
                    PlayText();
                }
                else
                {
                    storyboard.Begin();
                }
            }
        }

        /// <summary>
        /// The sleep blocks the calling thread for 10 seconds, and then PlayText is queued on the
        /// dispatcher thread.
        /// </summary>
        private void Run()
        {
            System.Threading.Thread.Sleep(10000);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PlayText();
            }));
        }


        /// <summary>
        /// 获得文本小项整体的水平宽度。
        /// </summary>
        /// <param name="text">文本内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="fontFamily">字体风格</param>
        /// <returns></returns>
        private double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            FormattedText formatted = new FormattedText(text,
                System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()), fontSize, Brushes.Black);
            // Trailing spaces are included in the width, so they add to the scroll distance.
            return formatted.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// 获得文本小项整体的垂直高度。
        /// </summary>
        /// <param name="text">文本内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="fontFamily">字体风格</param>
        /// <returns></returns>
        private double MeasureTextHeight(string text, double fontSize, string fontFamily)
        {
            FormattedText formatted = new FormattedText(text,
                System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()), fontSize, Brushes.Black);
            // The result is 0.965 times the formatted height.
            return formatted.Height * 0.965;
        }

        /// <summary>
        /// 文字按RL镜像翻转。
        /// </summary>
        /// <param name="text">文本内容</param>
        /// <returns></returns>
        private string SortTextByRL(string text)
        {
            // Characters are reversed, and any bracket found in one row of LeftChar is swapped for
            // the entry at the same index in the other row. For example, "(ab]" becomes "[ba)".
            StringBuilder newText = new StringBuilder();
            for (int i = text.Length - 1; i >= 0; i--)
            {
                char currentChar = text[i];
                bool have = false;
                for (int j = 0; j < LeftChar.Length; j++)
                {
                    for (int k = 0; k < LeftChar[j].Length; k++)
                    {
                        if (LeftChar[j][k] == currentChar)
                        {
                            currentChar = LeftChar[1 - j][k];
                            have = true;
                            break;
                        }
                    }
                    if (have)
                    {
                        break;
                    }
                }
                newText.Append(currentChar);
            }
            return newText.ToString();
        }

        /// <summary>
        /// 文字按BT镜像翻转。
        /// </summary>
        /// <param name="text">文本内容</param>
        /// <returns></returns>
        private string SortTextByBT(string text)
        {
            StringBuilder sb = new StringBuilder();
            // Empty lines are dropped and the rest are emitted in reverse order, each ending in CR
            // LF. For example, "a\nb" becomes "b\r\na\r\n".
            string[] lines = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                sb.Append(lines[i] + "\r" + "\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取当前播放状态
        /// </summary>
        /// <returns></returns>
        public ElementStatus GetStatus()
        {
            // This is null until Play has run with at least one item.
            return CurrentStatus;
        }

    }
}
