/*
 * Provides two text elements for the player. TextPlayer turns each item's attributes into a
 * TextModel and passes it to a TextControl, moving to the next item when the control raises
 * PlayOver. TitlePlayer scrolls a TextBlock on a Canvas inside a ScrollViewer with a Storyboard.
 * Its Play depends on Prepare having loaded the element data and status list. PlayText picks a
 * horizontal or vertical block from movedirection, styles it, and builds the animation in
 * LoadStoryboard; when the storyboard completes, the next item is loaded or the same storyboard
 * starts again. Both players keep a status list that GetStatus returns and that Stop resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RendaDex.Media.Constant;
using RendaDex.Media.Model;
using System.ComponentModel;
using System.Globalization;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.PlayerComponent.Implements;
using System.Windows.Documents;
using RendaDex.Media.PlayerComponent.Text;

namespace RendaDex.Media.PlayerComponent.Text
{
    [Description("text")]
    public class TextPlayer : BaseElementView, IStatusable
    {
        #region 播放
        /// <summary>
        /// Draws the current TextModel and raises PlayOver when an item is done; TextPlayer only
        /// supplies models and reacts to that event.
        /// </summary>
        private TextControl control;

        public TextPlayer()
        {
            control = new TextControl();
            control.PlayOver += control_PlayOver;
            // The element ignores hit testing, so clicks and touches pass through to whatever lies
            // beneath it.
            this.IsHitTestVisible = false;
            this.Children.Add(control);
        }
        /// <summary>
        /// Index of the item PlayText loads next. control_PlayOver advances it and wraps it to
        /// zero.
        /// </summary>
        private int index = 0;
        void control_PlayOver(bool isError)
        {
            int dataIndex = index % data.Items.Count;
            // The log reads the "src" attribute, while the status list and model use "content";
            // the log length is always 0.
            string ItemSrc = data.Items[dataIndex]["src"];
            PlayerLog.Statistic_WriteLog(cfg.LogSize,
                "text", element.DataProvider.ProgramID,
                ItemSrc, 0);
             index++;
            index %= data.Items.Count;
            bool completed = false;
            // Reaching zero means every item has shown once, so the element is asked whether it is
            // complete.
            if (index == 0)
            {
                completed = element.OnComplate();
            }
            // If OnComplate returns true, nothing is shown again here. Otherwise several items
            // move on to the next model, and a single item is shown again with its current model.
            if (!completed)
            {
                if (data.Items.Count > 1)
                {
                    PlayText();
                }
                else
                {
                    control.Show();
                }
            } 
        }
        ElementStatus CurrentStatus;
        ElementData data = null;
        string CurrentPlayItem = null;
        public override void Play()
        {
            data = element.ElementData;
            // Raises the text above other elements, using the same top z-index that TitlePlayer
            // uses.
            SetZIndex(this, ElementZIndex.TopMask);
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (var item in data.Items ?? new List<ItemData>())
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["content"],
                    Status = "WAITING"
                });
            }

            // An empty element reports completion through the dispatcher and never becomes visible
            // or PLAYING.
            if (data == null || data.Items == null || data.Items.Count == 0)
            {

                Dispatcher.BeginInvoke(new Action(() => { element.EmptyComplate(); }));
                return;
            }
            this.Visibility = Visibility.Visible;
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // A paused element goes through control.PausePlay instead of reloading, so its index
            // and model stay as they were.
            if (CurrentState == PlayState.PAUSED)
            {
                control.PausePlay();
            }
            else
            {
                // The control is sized from the element once, when playback starts fresh.
                control.Size = new Size(this.Width, this.Height);
                PlayText();
            }
            CurrentState = PlayState.PLAYING;
        }
        private void PlayText()
        {
            ItemData item = data.Items[index];
            // The previous item goes back to WAITING and the new one becomes PLAYING. With one
            // item, both tests match in the same pass, and it ends as PLAYING.
            foreach (var changeitem in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (changeitem.ID == CurrentPlayItem)
                {
                    changeitem.Status = "WAITING";
                }
                if (changeitem.ID == item["id"])
                {
                    changeitem.Status = "PLAYING";
                }
            }
            CurrentPlayItem = item["id"];
            TextModel model = new TextModel();
            LoadModel(item, ref model);
            control.Model = model;
            // Initialize runs after the model is set and before Show, so the control works from
            // the new item's values.
            control.Initialize();
            control.Show();
        }
        private void LoadModel(ItemData item, ref TextModel model)
        {
            // Colours are decimal integers packed as 0xRRGGBB. For example, "16711680" is
            // 0xFF0000, which splits into R=255, G=0, B=0, or red.
            int forecolor = 0xff0000;
            int backcolor = 0x000000;
            // int.TryParse writes 0 when it fails, so the forecolor fallback must be set again
            // after a failure. A bad backcolor simply becomes 0, which is black.
            if (!int.TryParse(item["forecolor"], out forecolor)) forecolor = 0xff0000;
            int.TryParse(item["backcolor"], out backcolor);
            model.Background = Color.FromRgb((byte)((backcolor & 0xff0000) >> 16), (byte)((backcolor & 0x00ff00) >> 8), (byte)(backcolor & 0x0000ff));
            model.Foreground = Color.FromRgb((byte)((forecolor & 0xff0000) >> 16), (byte)((forecolor & 0x00ff00) >> 8), (byte)(forecolor & 0x0000ff));
            model.Content = item["content"];
            int len = 0;
            // A missing or non-numeric len gives a CutLen of 0.
            int.TryParse(item["len"], out len);
            model.CutLen = (len);
            model.FontName = item["font"];
            double size = 0;
            double.TryParse(item["fontsize"], out size);
            model.FontSize = size;
            // temp is reused for each flag. bool.TryParse writes false when it fails, so a bad
            // value never carries over from the flag before it.
            bool temp = false;
            bool.TryParse(item["transparent"], out temp);
            model.IsTransparent = temp;
            bool.TryParse(item["bold"], out temp);
            model.IsBold = temp;
            bool.TryParse(item["underline"], out temp);
            model.IsUnderLine = temp;
            bool.TryParse(item["strikeout"], out temp);
            model.IsStrickout = temp;
            bool.TryParse(item["italic"], out temp);
            model.IsItalic = temp;
            bool.TryParse(item["stretch"], out temp);
            model.IsStretch = temp;
            TextModel.AlignType horizontalAlign;
            // The horizontal alignment keeps the model's own value when parsing fails, but the
            // vertical alignment and Align below take the enum's default.
            if (Enum.TryParse<TextModel.AlignType>(item["horizontalposition"], out horizontalAlign))
            {
                model.HorizontalAlignment = horizontalAlign;
            }
            TextModel.AlignType verticalAlign;
            Enum.TryParse<TextModel.AlignType>(item["verticalposition"], out verticalAlign);
            model.VerticalAlignment = verticalAlign;

            TextModel.AlignType align;
            Enum.TryParse<TextModel.AlignType>(item["position"], out align);
            model.Align = align;
            try
            {
                // The raw position strings are also passed on, as well as the parsed enums.
                model.HAlign = item["horizontalposition"];
                model.VAlign = item["verticalposition"];
            }
            catch
            {
            }
        }

        public override void Pause()
        {
            // Only a playing element pauses; calling Pause twice does not call PausePlay twice.
            if (CurrentState == PlayState.PLAYING)
            {
                base.Pause();
                control.PausePlay();
            }
        }

        public override void Stop()
        {
            // The status list is reset in every state; the control is stopped and hidden only when
            // playback had started.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                base.Stop();
                control.Stop();
                this.Visibility = Visibility.Collapsed;
            }
        }

        public override void Release()
        {
            // Stop runs before the base release, so the control is stopped while the element still
            // exists.
            Stop();
            base.Release();
        }
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
        #endregion
    }
}

namespace RendaDex.Media.PlayerComponent.Text
{
    [Description("title")]
    public class TitlePlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// Two rows of matching brackets. The opening bracket at column k in row 0 pairs with the
        /// closing bracket at column k in row 1, and SortTextByRL uses this to mirror them.
        /// </summary>
        char[][] LeftChar = new char[][]{
            new char[] { '[', '(', '{','<' ,'“','【' },
            new char[] { ']', ')', '}','>' ,'”','】' },
        };
        ElementStatus CurrentStatus;
        ElementData data = null;
        TextBlock txtBlockHorizontal, txtBlockVertical;
        ScrollViewer scroll;
        /// <summary>
        /// Index of the item PlayText shows; storyboard_Completed advances it and wraps it to zero.
        /// </summary>
        int CurrentIndex = 0;
        string CurrentPlayItem = null;
        Canvas mainCanvas;
        public TitlePlayer()
        {
            // Raises the priority of the thread that constructs the player, not of a separate
            // animation thread.
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            txtBlockHorizontal = new TextBlock();
            txtBlockVertical = new TextBlock();

            mainCanvas = new Canvas();
            scroll = new ScrollViewer();
            // The Canvas places the block at absolute positions and lets it move past its edges;
            // LoadStoryboard sets the scroll bars for each direction.
            scroll.Content = mainCanvas;
            this.IsHitTestVisible = false;
            this.Children.Add(scroll);
        }
        Storyboard storyboard = null;
        /// <summary>
        /// Loads the element data and builds the status list before Play. Without Prepare, data
        /// stays null and Play reports the element as empty.
        /// </summary>
        public override void Prepare()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (var item in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["content"],
                    Status = "WAITING"
                });
            }
            Panel.SetZIndex(this, ElementZIndex.TopMask);
            // The element stays hidden until Play has built the first animation.
            this.Visibility = Visibility.Collapsed;
            base.Prepare();
        }
        public override void Play()
        {
            if (data == null || data.Items == null || data.Items.Count == 0)
            {

                Dispatcher.BeginInvoke(new Action(() => { element.EmptyComplate(); }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // A paused element resumes its storyboard where it stopped. Any other state starts
            // again from the first item.
            if (CurrentState == PlayState.PAUSED)
            {
                storyboard.Resume();
            }
            else
            {
                CurrentIndex = 0;
                PlayText();
            }
            this.Visibility = Visibility.Visible;
            base.Play();
        }
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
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
            ResetPlayStatus(ref CurrentStatus);
            // The storyboard is stopped but kept. Only Release clears it, which
            // storyboard_Completed treats as a reason to rebuild.
            if (storyboard != null)
            {
                storyboard.Stop();
            }
            this.Visibility = Visibility.Collapsed;
            base.Stop();
        }
        public override void Release()
        {
            if (storyboard != null)
            {
                storyboard.Stop();
                storyboard = null;
            }
            this.Visibility = Visibility.Collapsed;
            base.Release();
        }
        private void PlayText()
        {
            if (data.Items == null || data.Items.Count == 0)
            {
                return;
            }
            ItemData item = data.Items[CurrentIndex];
            CurrentPlayItem = item["id"];
            // Unlike TextPlayer, each entry is set explicitly, so exactly the entries whose ID
            // matches the current item are PLAYING.
            foreach (var changeitem in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (changeitem.ID == CurrentPlayItem)
                {
                    changeitem.Status = "PLAYING";
                }
                else
                {
                    changeitem.Status = "WAITING";
                }
            }
            // Only one of the two blocks is on the canvas at a time. A movedirection outside lr,
            // rl, bt, tb and s leaves the canvas empty and builds no storyboard, so no Completed
            // event moves past that item.
            mainCanvas.Children.Clear();
            string direction = item["movedirection"];
            if (direction == "lr" || direction == "rl")
            {
                mainCanvas.Children.Add(txtBlockHorizontal);
                LoadText(item, txtBlockHorizontal);
                LoadColor(item, txtBlockHorizontal);
                LoadStoryboard(item, txtBlockHorizontal);
            }
            else if (direction == "bt" || direction == "tb" || direction == "s")
            {
                mainCanvas.Children.Add(txtBlockVertical);
                LoadText(item, txtBlockVertical);
                LoadColor(item, txtBlockVertical);
                LoadStoryboard(item, txtBlockVertical);
            }
        }
        private void LoadText(ItemData item, TextBlock txtBlock)
        {
            double size = 0;
            double.TryParse(item["fontsize"], out size);
            txtBlock.FontSize = size;
            bool temp = false;
            // Each flag is read into temp and copied at once; a failed parse writes false.
            bool.TryParse(item["bold"], out temp);
            bool isbold = temp;
            bool.TryParse(item["underline"], out temp);
            bool isunderline = temp;
            bool.TryParse(item["strikeout"], out temp);
            bool isstrikeout = temp;
            bool.TryParse(item["italic"], out temp);
            bool isitalic = temp;



            // Strikethrough and underline are gathered into one list, so both can apply together.
            List<TextDecoration> textTds = new List<TextDecoration>();

            if (isstrikeout)
            {
                foreach (var td in TextDecorations.Strikethrough)
                {
                    textTds.Add(td);
                };
            }

            if (isunderline)
            {
                foreach (var td in TextDecorations.Underline)
                {
                    textTds.Add(td);
                }
            }
            txtBlock.TextDecorations = new TextDecorationCollection(textTds);
            txtBlock.FontStyle = isitalic ? FontStyles.Italic : FontStyles.Normal;
            // Bold is drawn with UltraBlack weight, and LoadStoryboard measures with the same
            // weight, so the measured width matches the text on screen.
            txtBlock.FontWeight = isbold ? FontWeights.UltraBlack : FontWeights.Normal;
            txtBlock.FontFamily = new FontFamily(item["font"]);
            txtBlock.Text = item["content"];
            // Alignment problems are swallowed, so a bad position never stops the item from
            // playing.
            try
            {
                if (item["horizontalposition"] == "left")
                {
                    txtBlock.TextAlignment = TextAlignment.Left;
                }
                if (item["horizontalposition"] == "right")
                {
                    txtBlock.TextAlignment = TextAlignment.Right;
                }
                if (item["horizontalposition"] == "center_horizontal")
                {
                    txtBlock.TextAlignment = TextAlignment.Center;
                }
                if (item["verticalposition"] == "top")
                {
                    mainCanvas.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }
                if (item["verticalposition"] == "bottom")
                {
                    Typeface mTypeface = new Typeface(txtBlock.FontFamily, txtBlock.FontStyle, txtBlock.FontWeight, FontStretches.Normal);

                    //得到文字
                    Rect mTextRect = GetTextBounds(mTypeface, txtBlock.Text, txtBlock.FontSize);

                    //取得文字的宽度占播放器的比例
                    double temprate = mTextRect.Width / Width;
                }
                if (item["verticalposition"] == "center_vertical")
                {
                    mainCanvas.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                }
            }
            catch
            {
            }

            
        }
        /// <summary>
        /// 得到文本大小
        /// </summary>
        /// <param name="mTypeface"></param>
        /// <param name="text"></param>
        /// <param name="fontSize"></param>
        /// <returns></returns>
        private Rect GetTextBounds(Typeface mTypeface, string text, double fontSize)
        {
            //创建文字元素
            FormattedText mFormattedText = new FormattedText(
                         text ,
                         CultureInfo.GetCultureInfo("en-us"),
                         FlowDirection.LeftToRight,
                         mTypeface,
                         fontSize,
                         System.Windows.Media.Brushes.Black);


            // The bounds come from the glyph outlines drawn at the origin, so they describe the
            // inked area rather than the line box.
            Geometry mGeometry = mFormattedText.BuildGeometry(new Point(0, 0));
            Rect mTextRect = mGeometry.Bounds;
            return mTextRect;
        }
        private void LoadColor(ItemData item, TextBlock txtBlock)
        {
            int color = 0xff0000;
            if (!int.TryParse(item["forecolor"], out color)) color = 0xff0000;
            var drawColor = Color.FromRgb((byte)((color & 0xff0000) >> 16), (byte)((color & 0x00ff00) >> 8), (byte)(color & 0x0000ff));
            txtBlock.Foreground = new SolidColorBrush(drawColor);
            bool temp = false;
            bool.TryParse(item["transparent"], out temp);
            // A transparent item clears the element background and returns early, so backcolor is
            // never read.
            if (temp)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }
            int backcolor = 0x000000;
            // A missing or bad backcolor parses as 0 and gives a black background.
            int.TryParse(item["backcolor"], out backcolor);
            var drawBackColor = Color.FromRgb((byte)((backcolor & 0xff0000) >> 16), (byte)((backcolor & 0x00ff00) >> 8), (byte)(backcolor & 0x0000ff));
            this.Background = new SolidColorBrush(drawBackColor);
        }

        private void LoadStoryboard(ItemData item, TextBlock txtBlock)
        {
            // A fresh storyboard is built for every item, and Completed is attached only to that
            // new instance.
            storyboard = new Storyboard();
            // The new TranslateTransform is what the vertical property paths "(0).(1)" and
            // "(0).(2)" resolve against.
            txtBlock.RenderTransform = new TranslateTransform();
            double t = 0;
            int scrollTime = 0;
            // A missing speed parses as 0. That still gives a divisor of 10 in the duration
            // formulas, never zero.
            int.TryParse(item["speed"], out scrollTime);
            string direction = item["movedirection"];
            switch (direction)
            {
                #region 横向滚动
                case "lr":
                case "rl":
                    DoubleAnimationUsingPath animationH = new DoubleAnimationUsingPath();
                    animationH.Source = PathAnimationSource.X;

                    #region  横向移动垂直居中
                    PathGeometry pathGeometry = new PathGeometry();
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.IsClosed = false;
                    //激活
                    bool.TryParse(item["italic"], out bool isitalic);
                    bool.TryParse(item["bold"], out bool isbold);
                    //判断计算文本长度
                    string fontStyle = isitalic ? FontStyles.Italic.ToString() : FontStyles.Normal.ToString();
                    string fontWeight = isbold? FontWeights.UltraBlack.ToString(): FontWeights.Normal.ToString();
                    
                    // The italic and bold strings are only compared back to their own values, so
                    // this measures with the same style and weight LoadText applied.
                    double SingleInlineActualWidth =
                     MeasureTextWidth(
                                      txtBlock.Text,
                                      txtBlock.FontSize,
                                      new FontFamily(txtBlock.FontFamily.Source),
                                      fontStyle == FontStyles.Italic.ToString()? FontStyles.Italic : FontStyles.Normal,
                                      fontWeight == FontWeights.UltraBlack.ToString() ? FontWeights.UltraBlack : FontWeights.Normal
                                      );
                    // The block is made as wide as its text, so the path length below covers the
                    // whole text.
                    txtBlock.Width = SingleInlineActualWidth;
                    Point start, end;
                    if (direction == "lr")
                    {
                        // lr starts with the text just off the left edge and ends just past the
                        // right edge; rl runs the other way.
                        start = new Point(-SingleInlineActualWidth, 0);
                        end = new Point(element.width, 0);
                    }
                    else
                    {
                        start = new Point(element.width, 0);
                        end = new Point(-SingleInlineActualWidth, 0);
                    }
                    scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    // The duration in seconds is (element width + text width) / (speed * 30 + 10).
                    // For example, width 800, text 400 and speed 2 give 1200 / 70 ≈ 17.1 s, and
                    // speed 0 gives 120 s.
                    t = (element.width + SingleInlineActualWidth) / (scrollTime * 30 + 10);
                    animationH.Duration = new Duration(TimeSpan.FromSeconds(t));
                    pathFigure.StartPoint = start;
                    // An ArcSegment with zero Size is drawn as a straight line, so the X source of
                    // the path runs linearly from start to end.
                    pathFigure.Segments.Add(new ArcSegment { Point = end, Size = new Size(0, 0), IsSmoothJoin = true, SweepDirection = SweepDirection.Counterclockwise });
                    pathGeometry.Figures.Add(pathFigure);
                    animationH.PathGeometry = pathGeometry;
                    Storyboard.SetTarget(animationH, txtBlock);
                    // The path's X values drive Canvas.Left, not the render transform used by the
                    // vertical cases.
                    Storyboard.SetTargetProperty(animationH, new PropertyPath(Canvas.LeftProperty));
                    storyboard.Children.Add(animationH);
                    int times = 0;
                    // A missing or bad times value parses as 0 before it is used as the repeat
                    // count.
                    int.TryParse(item["times"], out times);
                    storyboard.RepeatBehavior = new RepeatBehavior(times);
                    storyboard.Completed += storyboard_Completed;
                    break;
                #endregion
                #region 纵向滚动
                case "bt":
                case "tb":

                case "s":
                    DoubleAnimation animation = new DoubleAnimation();
                    double fromValue = 0, toValue = 0;

                    int.TryParse(item["speed"], out scrollTime);

                    Storyboard.SetTarget(animation, txtBlock);
                    DependencyProperty[] properties = new DependencyProperty[] {
                                UIElement.RenderTransformProperty,
                                TranslateTransform.XProperty,
                                TranslateTransform.YProperty
                            };

                    // Vertical text is wrapped to the element width, which matches the
                    // MaxTextWidth that MeasureTextHeight uses.
                    txtBlock.Width = element.width;
                    txtBlock.TextWrapping = TextWrapping.Wrap;
                    switch (direction)
                    {
                        case "bt":
                        case "tb":
                            double textHeight = MeasureTextHeight(txtBlock.Text, txtBlock.FontSize, txtBlock.FontFamily.Source);

                            if (direction == "tb")
                            {
                                // tb starts with the wrapped text just above the top and moves it
                                // down past the bottom; bt moves it up from below.
                                fromValue = -textHeight   ;
                                toValue = element.height;
                            }
                            else
                            {
                                fromValue = element.height;
                                toValue = -textHeight ;
                            }
                            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                            Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(2)", properties));
                            // The duration is (element height + text height) / (speed * 5 + 10).
                            // For example, height 200, text 100 and speed 4 give 300 / 30 = 10 s.
                            t = (element.height + textHeight) / (scrollTime * 5 + 10);
                            break;
                        case "s":
                            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

                            // For "s", From and To both stay 0, so the text does not move. The
                            // animation only holds it on screen for len seconds, or 1 s when len
                            // is missing or not positive.
                            Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", properties));
                            if (!double.TryParse(item["len"], out t) || t <= 0) t = 1;
                            break;
                        default:
                            break;
                    }

                    animation.From = fromValue;
                    animation.To = toValue;
                    animation.Duration = TimeSpan.FromSeconds(t);
                    storyboard.Children.Add(animation);
                    int time = 0;
                    int.TryParse(item["times"], out time);
                    storyboard.RepeatBehavior = new RepeatBehavior(time);
                    storyboard.Completed += storyboard_Completed;
                    break;
                #endregion
                default:
                    break;
            }
            // Begin starts whichever storyboard was built. With an unknown direction, the
            // storyboard is empty and its Completed handler is not attached.
            storyboard.Begin();
        }
        void storyboard_Completed(object sender, EventArgs e)
        {
            int dataIndex =  CurrentIndex %data.Items.Count;
            // The log reads the "src" attribute of the item that just finished, with a length of
            // 0.
            string ItemSrc = data.Items[dataIndex]["src"];
            PlayerLog.Statistic_WriteLog(cfg.LogSize,
                "title", element.DataProvider.ProgramID,
                ItemSrc, 0);
            CurrentIndex++;
            CurrentIndex %= data.Items.Count;
            bool completed = false;
            // Wrapping to zero means every item has played once, so the element is asked whether
            // it is complete.
            if(CurrentIndex ==0)
            {
                completed = element.OnComplate();
            }
            if (!completed)
            {
                // Several items, or a storyboard cleared by Release, go through PlayText. A single
                // item simply begins its existing storyboard again.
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
        /// Blocks the calling thread for ten seconds, then queues PlayText on the dispatcher,
        /// because PlayText changes UI elements owned by that thread.
        /// </summary>
        private void Run()
        {
            Thread.Sleep(10000);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PlayText();
            }));
        }
        private double MeasureTextWidth(string text, double fontSize, FontFamily fontFamily,
    FontStyle fontStyle, FontWeight fontWeight)
        {
            FormattedText ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal), fontSize, Brushes.Black);
            // Trailing spaces are counted, so a gap at the end of the text stays part of the
            // distance it scrolls.
            return ft.WidthIncludingTrailingWhitespace;
        }
        private double MeasureTextHeight(string text, double fontSize, string fontFamily)
        {
            // The typeface uses only the family name with normal style and weight. The bold and
            // italic settings from LoadText do not affect the measured height.
            Typeface typeface = new Typeface(fontFamily.ToString());
            FormattedText formattedText = new FormattedText(
                text, CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, System.Windows.Media.Brushes.Black);

            // Limiting the width to the element makes the text wrap, so the returned height covers
            // every wrapped line.
            formattedText.MaxTextWidth = this.element.width;
            return formattedText.Height;
        }

        /// <summary>
        /// Reverses the text and swaps each bracket with its partner from LeftChar. For example,
        /// "a(b" becomes "b)a": the characters come back as b, ( and a, and '(' at row 0, column 1
        /// becomes ')'.
        /// </summary>
        private string SortTextByRL(string text)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = text.Length - 1; i >= 0; i--)
            {
                char c = text[i];
                bool swapped = false;
                for (int j = 0; j < LeftChar.Length; j++)
                {
                    for (int k = 0; k < LeftChar[j].Length; k++)
                    {
                        if (LeftChar[j][k] == c)
                        {
                            c = LeftChar[1 - j][k];
                            swapped = true;
                            break;
                        }
                    }
                    if (swapped)
                    {
                        break;
                    }
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        private string SortTextByBT(string text)
        {
            StringBuilder builder = new StringBuilder();
            // Both '\r' and '\n' split, and empty entries are dropped, so CRLF pairs and blank
            // lines leave no empty lines. For example, "A\r\nB" becomes "B\r\nA\r\n".
            string[] lines = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                builder.Append(lines[i] + "\r\n");
            }
            return builder.ToString();
        }
        #endregion
        #region 获取元素状态
        /// <summary>
        /// Returns the list built in Prepare; it is null until Prepare has run.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
        #endregion
    }
}
