/*
 * Plays the current weekday as styled text inside a program. Play reads the element data, picks
 * the weekday name in the format that data names, builds a TextModel from its styling keys and
 * shows it in a TextControl. Whenever that control reports PlayOver, the weekday is worked out
 * again and shown again, so a change of day appears on the next cycle. A separate one-second timer
 * asks the element whether its play time is complete. Pause, Stop and Release move through the
 * PlayState kept by the base class.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Component.Week
{
    /// <summary>
    /// 节目中的本函数信息播放
    /// </summary>
    [Description("week")]
    public class WeekPlayer : BaseElementView, IStatusable
    {
        #region 本函数信息播放(2018/7/2)+WeekPlayer()
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeekPlayer()
            : base()
        {
            //初始化本函数控件
            control = new TextControl();
            // Each finished pass of the text restarts it with a freshly computed weekday.
            control.PlayOver += control_PlayOver;
            this.Children.Add(control);

            //初始化自检定时器
            complateTimer = new DispatcherTimer();
            complateTimer.Tick += complateTimer_Tick;
            complateTimer.Interval = TimeSpan.FromSeconds(1.0);
            // The timer is created stopped, and only a first Play starts it.
            complateTimer.Stop();
        }

        /// <summary>
        /// 自检定时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void complateTimer_Tick(object sender, EventArgs e)
        {
            //自检播放时长,触发PlayOver或TimeOut事件
            if (element.OnComplate())
            {
                // Once element.OnComplate reports true, polling stops until Play starts the timer
                // again.
                complateTimer.Stop();
            }
        }

        /// <summary>
        /// 本函数文字的播放结束事件
        /// </summary>
        /// <param name="isError">是否因为错误引起的播放结束</param>
        void control_PlayOver(bool isError)
        {
            // The format is read from data on every cycle, so it follows whatever data Play last
            // loaded.
            string format = data["format"].ToString();
            content = this.Week(format);
            //播放下一截文本
            PlayText(content);
        }

        #endregion

        #region IPlayable成员相关(2018/7/2)+Play()/Pause()/Stop()/Release()
        /// <summary>
        /// 播放本函数信息
        /// </summary>
        public override void Play()
        {
            data = element.ElementData;
            // A high Z index keeps the weekday text above sibling elements in the same panel.
            System.Windows.Controls.Panel.SetZIndex(this, ElementZIndex.TopMask);
            // Status is rebuilt from the id and type entries on every call, even when already
            // playing, and before the early return.
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            this.Visibility = System.Windows.Visibility.Visible;
            //已经播放
            if (CurrentState == PlayState.PLAYING)
                return;
            //继续播放
            if (CurrentState == PlayState.PAUSED)
            {
                // Resuming re-enables the completion timer and goes through the same PausePlay
                // call that Pause uses.
                complateTimer.IsEnabled = true;
                control.PausePlay();
            }
            else
            {
                //第一次播放
                control.Size = new System.Windows.Size(this.Width, this.Height);                
                string format = data["format"].ToString();
                content = this.Week(format);
                PlayText(content);
                complateTimer.Start();
            }
            CurrentState = PlayState.PLAYING;
        }

        public string Week(string format)
        {
             // DayOfWeek runs from Sunday as 0 to Saturday as 6, which matches the order of the
             // three name arrays. On a Wednesday lastWeek is 3, and the english format gives
             // "Wednesday".
             lastWeek = Convert.ToInt32(DateTime.Now.DayOfWeek);
            // Only "english" and "englishAbbr" are recognised. Any other format, or an empty one,
            // gives the Chinese name.
            if (format == "english")
            {
                return week_eng[lastWeek];
            }
            else if (format == "englishAbbr")
            {
                return week_engAbbr[lastWeek];
            }
            else
            {
                return week_chn[lastWeek];
            }
        }
         
        string[] week_eng = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        string[] week_engAbbr = { "Sun", "Mon", "Tues", "Wed", "Thur", "Fri", "Sat" };
        string[] week_chn = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        /// <summary>
        /// 播放指定的文本
        /// </summary>
        /// <param name="content">要播放文本</param>
        void PlayText(string content)
        {
            TextModel model = new TextModel();
            LoadModel(data, content, ref model);
            control.Model = model;
            control.Initialize();
            control.Show();
        }

        /// <summary>
        /// 加载文本参数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="model"></param>
        private void LoadModel(ElementData item, string content, ref TextModel model)
        {
            // Colours are packed 0xRRGGBB integers; for example 0xFF8000 splits into red 255,
            // green 128 and blue 0. A missing or unparsable colour keeps its default.
            int forecolor = 255 << 16;
            int backcolor = 0;
            if (!int.TryParse(item["forecolor"], out forecolor)) forecolor = 255 << 16;
            int.TryParse(item["backcolor"], out backcolor);
            model.Background = Color.FromRgb((byte)(backcolor >> 16), (byte)((backcolor & 0xff00) >> 8), (byte)(backcolor & 0xff));
            model.Foreground = Color.FromRgb((byte)(forecolor >> 16), (byte)((forecolor & 0xff00) >> 8), (byte)(forecolor & 0xff));
            model.Content = content;
            model.CutLen = 1;
            model.FontName = item["font"];

            // double.TryParse leaves 0 when fontsize is missing or cannot be parsed.
            double fontSize = 0.0;
            double.TryParse(item["fontsize"], out fontSize);
            model.FontSize = fontSize;

            // The same t serves every flag. Each bool.TryParse overwrites it, with false on
            // failure, so one flag's value never carries into the next.
            bool t = false;
            bool.TryParse(item["transparent"], out t);
            model.IsTransparent = t;

            bool.TryParse(item["bold"], out t);
            model.IsBold = t;

            bool.TryParse(item["underline"], out t);
            model.IsUnderLine = t;


            bool.TryParse(item["strikeout"], out t);
            model.IsStrickout = t;

            bool.TryParse(item["italic"], out t);
            model.IsItalic = t;

            bool.TryParse(item["stretch"], out t);
            model.IsStretch = t;
            TextModel.AlignType align;
            // A position that does not parse leaves the default value of AlignType.
            Enum.TryParse(item["position"], out align);
            model.Align = align;

            // Any exception while reading the two position entries is ignored. HAlign and VAlign
            // then keep the values the new TextModel started with.
            try
            {
                model.HAlign = item["horizontalposition"];
                model.VAlign = item["verticalposition"];
            }
            catch
            {
            }
        }

        

        /// <summary>
        /// 暂停播放本函数文字
        /// </summary>
        public override void Pause()
        {
            // Only a playing element pauses. Calling Pause again while paused does nothing, so a
            // second call does not send PausePlay back.
            if (CurrentState == PlayState.PLAYING)
            {
                base.Pause();
                complateTimer.IsEnabled = false;
                control.PausePlay();
            }
        }

        /// <summary>
        /// 停止播放本函数文字
        /// </summary>
        public override void Stop()
        {
            // Status is reset even when nothing is playing. The rest runs only for a playing or
            // paused element.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                base.Stop();
                complateTimer.IsEnabled = false;
                control.Stop();
                // Hidden rather than Collapsed, so the element keeps its layout slot. Play makes
                // it visible again.
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 释放所有资源
        /// </summary>
        public override void Release()
        {
            Stop();
            // Stop leaves the timer alone when the element was never playing, so the timer is also
            // disabled here before the base release.
            complateTimer.IsEnabled = false;
            base.Release();
        }
        #endregion

        #region IStatusable成员(2018/7/2)+GetStatus()
        /// <summary>
        /// 获得本函数文字插件的状态消息
        /// </summary>
        /// <returns></returns>
        public ElementStatus GetStatus()
        {
            // Null until the first Play builds it.
            return CurrentStatus;
        }
        #endregion

        #region 本函数相关+成员
        TextControl control;
        //当前元素状态
        ElementStatus CurrentStatus;
        ElementData data;
        DispatcherTimer complateTimer;
        int lastWeek;
        string content = string.Empty;
        #endregion
    }
}
