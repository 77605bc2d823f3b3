/*
 * Renders a ticket-taking button: a background image that swaps between pressed and released
 * pictures, with a centred caption. After five seconds without interaction it reports completion
 * to its element. Prepare resolves both image paths and registers them with BitmapPool, Play
 * builds the caption and shows the released image, and OnAction reacts to click, down and up
 * events. Each incoming action restarts the completion timer, which keeps ticking until
 * element.OnComplate() returns true.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Drawing.Color;

namespace RendaDex.Media.PlayerComponent.Queue
{
    /// <summary>
    /// 取号按钮
    /// </summary>
    [Description("taketicketgroupbutton")]
    public class TakeTicketGroupButton : BaseInterationElementView, OnActionlistener
    {

        /// <summary>
        /// These are matched against each item's state attribute in Prepare and against event
        /// strings in OnAction and SetBackground.
        /// </summary>
        private const string STATE_UP = "up";

        private const string STATE_DOWN = "down";

        /// <summary>
        /// Fallback images under the application base directory, used when the configured files are
        /// missing.
        /// </summary>
        private string DEFAULT_UP = AppDomain.CurrentDomain.BaseDirectory + @"BtnImage\up.png";

        private string DEFAULT_DOWN = AppDomain.CurrentDomain.BaseDirectory + @"BtnImage\down.png";

        private ElementData mData;

        // 停留5s后完成播放
        private DispatcherTimer complateTimer;

        /// <summary>
        /// Resolved image paths, filled by Prepare and used as BitmapPool keys by SetBackground.
        /// </summary>
        private string mDownImageSrc = "";

        private string mUpImageSrc = "";

        /// <summary>
        /// The view registers itself as its own action listener so that OnAction receives its
        /// events; the timer is only started later by Play.
        /// </summary>
        public TakeTicketGroupButton()
        {
            //设置事件监听
            SetOnActionlistener(this);
            //完成计时器
            complateTimer = new DispatcherTimer();
            complateTimer.Tick += complateTimer_Tick;
            // 5秒触发
            complateTimer.Interval = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Each tick asks the element to complete; a false result leaves the timer running, so it
        /// tries again five seconds later.
        /// </summary>
        private void complateTimer_Tick(object sender, EventArgs e)
        {
            if (element.OnComplate())
            {
                //完成播放
                complateTimer.Stop();
            }
        }

        public override void Prepare()
        {
            base.Prepare();
            mData = element.ElementData;

            string uimageSrc = string.Empty;
            string dimageSrc = string.Empty;

            // If several items share a state, the last one wins; items with any other state are
            // ignored.
            foreach (var item in mData.Items)
            {
                if (item["state"] == STATE_UP)
                {
                    uimageSrc = item["src"];
                }
                else if (item["state"] == STATE_DOWN)
                {
                    dimageSrc = item["src"];
                }
            }
            //拼接图片资源路径
            string filePrefix = element.DataProvider.FilePrefix;
            //默认图片路径
            string upImagePath = string.Empty;
            //在抬起图片资源存在时，upImageFound为true,否则使用默认图片资源
            bool upImageFound = false;
            bool downImageFound = false;
            // A configured path is FilePrefix plus src with forward slashes turned into
            // backslashes, and it is used only if that file exists on disk.
            if (!string.IsNullOrWhiteSpace(uimageSrc))
            {
                upImagePath = filePrefix + uimageSrc;
                upImagePath = upImagePath.Replace("/", @"\");
                if (File.Exists(upImagePath))
                {
                    upImageFound = true;
                }
            }
            if (upImageFound)
            {
                mUpImageSrc = upImagePath;
            }
            else
            {
                mUpImageSrc = DEFAULT_UP;
            }

            string downImagePath = string.Empty;
            if (!string.IsNullOrWhiteSpace(dimageSrc))
            {
                downImagePath = filePrefix + dimageSrc;
                downImagePath = downImagePath.Replace("/", @"\");
                if (File.Exists(downImagePath))
                {
                    downImageFound = true;
                }
            }
            // The pressed image falls back to the found released image before the default, so a
            // button with only an up picture keeps the same look when pressed.
            if (downImageFound)
            {
                mDownImageSrc = downImagePath;
            }
            else if (upImageFound)
            {
                mDownImageSrc = upImagePath;
            }
            else
            {
                mDownImageSrc = DEFAULT_DOWN;
            }

            // Both paths are registered here so that SetBackground can fetch them from the pool by
            // the same keys.
            BitmapPool.RegisterBitmap(mUpImageSrc);
            BitmapPool.RegisterBitmap(mDownImageSrc);

            bool isTop = false;
            bool.TryParse(mData["topmost"], out isTop);
            if (isTop)
            {
                SetZIndex(this, ElementZIndex.TopMask);
            }
        }

        /// <summary>
        /// While already playing this returns at once; from PAUSED it re-enables the timer,
        /// otherwise it starts it, and in both cases it rebuilds the caption and shows the released
        /// image.
        /// </summary>
        public override void Play()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }

            if (CurrentState == PlayState.PAUSED)
            {
                complateTimer.IsEnabled = true;
            }
            else
            {
                complateTimer.Start();
            }

            Visibility = Visibility.Visible;

            InitButton();
            SetBackground(STATE_UP);

            base.Play();
        }

        /// <summary>
        /// Disabling the timer holds the completion countdown, and Play re-enables it on resume.
        /// </summary>
        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                complateTimer.IsEnabled = false;
                base.Pause();
            }
        }

        public override void Stop()
        {
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                complateTimer.Stop();
                Visibility = Visibility.Hidden;
                base.Stop();
            }
        }

        #region 按钮显示方式

        // 设置按钮样式
        private void InitButton()
        {
            // Every setting has a default: SimHei font, size 40 when empty or unparsable, and
            // black text.
            string content = mData["buttonText"];
            string fontType = mData["font"];
            if (string.IsNullOrEmpty(fontType))
            {
                fontType = "SimHei";
            }

            //文字大小
            double fontSize = 40;
            if (!string.IsNullOrEmpty(mData["fontSize"]))
            {
                if (!double.TryParse(mData["fontSize"], out fontSize)) fontSize = 40;
            }


            string colorStr = "#000000";
            if (!string.IsNullOrEmpty(mData["textColor"]))
            {
                colorStr = mData["textColor"];
            }
            // textColor is an HTML colour string such as #FF0000 or a colour name, and the parsed
            // alpha is kept when it is converted to a WPF colour.
            Color drawingColor = ColorTranslator.FromHtml(colorStr);
            System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);

            string fontStyle = mData["style"];
            //显示文字
            TextBlock txt = new TextBlock();
            txt.Text = content;
            txt.FontSize = fontSize;
            txt.Foreground = new SolidColorBrush(mediaColor);
            txt.HorizontalAlignment = HorizontalAlignment.Center;
            txt.VerticalAlignment = VerticalAlignment.Center;
            txt.FontFamily = new System.Windows.Media.FontFamily(fontType);
            // The style is compared case-insensitively and only one of bold, italic or underline
            // applies; other values leave the text plain.
            if (!string.IsNullOrEmpty(fontStyle))
            {
                if (fontStyle.ToLower() == "bold")
                {
                    //加粗
                    txt.FontWeight = FontWeights.Bold;
                }
                else if (fontStyle.ToLower() == "italic")
                {
                    //斜体
                    txt.FontStyle = FontStyles.Italic;
                }
                else if (fontStyle.ToLower() == "underline")
                {
                    //下划线
                    txt.TextDecorations = TextDecorations.Underline;
                }
            }

            //平均3行布局
            Grid grid = new Grid();
            // Three equal star rows put the caption in the middle third of the button's height.
            for (int i = 0; i < 3; i++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(1, GridUnitType.Star);
                grid.RowDefinitions.Add(row);
            }
            grid.Children.Add(txt);
            //设置文字布局为grid中间一行
            Grid.SetRow(txt, 1);

            // Clearing first stops repeated Play calls from stacking several captions.
            Children.Clear();
            Children.Add(grid);
        }

        // 设置按钮样式
        private void SetBackground(string state)
        {
            // Any state other than up or down leaves the background unchanged.
            if (state == STATE_UP)
            {
                this.Background = new ImageBrush(BitmapPool.GetBitmap(mUpImageSrc));
            }
            else if (state == STATE_DOWN)
            {
                this.Background = new ImageBrush(BitmapPool.GetBitmap(mDownImageSrc));
            }
        }

        #endregion

        /// <summary>
        /// Accepts every action without doing anything.
        /// </summary>
        public override bool DoAction(ActionData action)
        {
            return true;
        }

        /// <summary>
        /// Returns true, so the event is not intercepted, unless a click goes to Handle, whose
        /// result is returned instead.
        /// </summary>
        public bool OnAction(string eventString)
        {
            //默认为true,不拦截事件
            bool result = true;
            //处理完成播放逻辑
            complateTimer.IsEnabled = false;
            // Every event, including down and up, counts as interaction: switching IsEnabled off
            // and back on restarts the five-second countdown and so delays completion.
            complateTimer.IsEnabled = true;

            // A click runs the shared Handle logic and writes an interaction log entry with the
            // program id and the element's name; down and up only swap the background image.
            if (eventString == "click")
            {
                result = Handle(eventString);
                //交互日志
                PlayerLog.InteractionInfo_WriteLog(cfg.LogSize, "button", element.DataProvider.ProgramID,
                    mData["name"], "click");
            }
            else if (eventString == STATE_DOWN)
            {
                SetBackground(STATE_DOWN);
            }
            else if (eventString == STATE_UP)
            {
                SetBackground(STATE_UP);
            }

            return result;
        }
    }
}
