/*
 * Shows a two-state image button. Prepare takes the up and down images from the items' "state" and
 * "src" values, falling back to the up image or bundled defaults when files are missing, registers
 * both in BitmapPool, and can raise the element to the top layer. Play shows the up image and
 * starts a five-second timer that keeps asking the element to complete. OnAction, the listener set
 * in the constructor, restarts that countdown on every event, swaps the image on "down" or "up",
 * and handles and logs "click".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System.ComponentModel;

namespace RendaDex.Media.PlayerComponent.Buttons
{
    /// <summary>
    /// 按钮
    /// </summary>
    [Description("button")]
    public class ButtonElementPlayer : BaseInterationElementView, OnActionlistener
    {
        /// <summary>
        /// These values match both the items' "state" value and the event strings passed to
        /// OnAction.
        /// </summary>
        private const string STATE_UP = "up";
        private const string STATE_DOWN = "down";

        private string mDownImageSrc = "";
        private string mUpImageSrc = "";

        private ElementData mData;

        private DispatcherTimer complateTimer;

        /// <summary>
        /// Bundled images under the application base directory, used when the element gives none.
        /// </summary>
        private string DEFAULT_UP = AppDomain.CurrentDomain.BaseDirectory + "BtnImage\\up.png";
        private string DEFAULT_DOWN = AppDomain.CurrentDomain.BaseDirectory + "BtnImage\\down.png";

        public ButtonElementPlayer()
        {
            // Registers this instance as its own action listener so OnAction receives the events.
            this.SetOnActionlistener(this);

            //超时检测
            complateTimer = new DispatcherTimer();
            complateTimer.Tick += new EventHandler(complateTimer_Tick);
            // Five seconds without interaction trigger complateTimer_Tick.
            complateTimer.Interval = TimeSpan.FromSeconds(5);
        }

        private void videoTimer_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 超时检测
        /// </summary>
        private void complateTimer_Tick(object sender, EventArgs e)
        {
            // Repeats every five seconds until the element accepts completion.
            if (element.OnComplate())
            {
                complateTimer.Stop();
            }
        }


        public override void Prepare()
        {
            base.Prepare();

            mData = element.ElementData;

            string stateUpSrc = string.Empty;
            string stateDownSrc = string.Empty;

            // For each state the last matching item wins; items with any other state are ignored.
            foreach (ItemData itemData in mData.Items)
            {
                if (itemData["state"] == STATE_UP)
                {
                    stateUpSrc = itemData["src"];
                }
                else if (itemData["state"] == STATE_DOWN)
                {
                    stateDownSrc = itemData["src"];
                }
            }

            string prefix = element.DataProvider.FilePrefix;
            string upPath = string.Empty;
            bool hasUp = false;
            bool hasDown = false;

            if (!string.IsNullOrWhiteSpace(stateUpSrc))
            {
                // The prefix and src are joined with slashes converted; the image is used only if
                // the file exists.
                upPath = prefix + stateUpSrc;
                upPath = upPath.Replace("/", "\\");
                if (System.IO.File.Exists(upPath))
                {
                    hasUp = true;
                }
            }

            if (hasUp)
            {
                mUpImageSrc = upPath;
            }
            else
            {
                mUpImageSrc = DEFAULT_UP;
            }

            string downPath = string.Empty;

            if (!string.IsNullOrWhiteSpace(stateDownSrc))
            {
                downPath = prefix + stateDownSrc;
                downPath = downPath.Replace("/", "\\");
                if (System.IO.File.Exists(downPath))
                {
                    hasDown = true;
                }
            }

            if (hasDown)
            {
                mDownImageSrc = downPath;
            }
            else
            {
                // Without a down image, the custom up image serves both states; with neither,
                // DEFAULT_DOWN is used.
                if (hasUp)
                {
                    mDownImageSrc = upPath;
                }
                else
                {
                    mDownImageSrc = DEFAULT_DOWN;
                }
            }

            // Registration lets SetBackground fetch both images through GetBitmap.
            BitmapPool.RegisterBitmap(mUpImageSrc);
            BitmapPool.RegisterBitmap(mDownImageSrc);

            //显示最上层
            bool isTopmost = false;//是否是最上层
            // Missing or invalid values leave the button at its normal layer.
            bool.TryParse(mData["topmost"], out isTopmost);
            if (isTopmost)
            {
                Panel.SetZIndex(this, ElementZIndex.TopMask);
            }
        }

        public override void Play()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == PlayState.PAUSED)
            {
                // Both branches leave the countdown running; resuming from pause re-enables it.
                complateTimer.IsEnabled = true;
            }
            else
            {
                complateTimer.Start();
            }

            this.Visibility = Visibility.Visible;

            //设置按钮为开启按钮状态
            SetBackground(STATE_UP);

            base.Play();
        }

        public override void Pause()
        {
            // Pause acts only while playing, and Stop only while playing or paused, so repeated
            // calls do nothing.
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

                this.Visibility = Visibility.Hidden;

                base.Stop();
            }
        }

        private void SetBackground(string state)
        {
            if (state == STATE_UP)
            {
                this.Background = new System.Windows.Media.ImageBrush(BitmapPool.GetBitmap(mUpImageSrc));
            }
            else if (state == STATE_DOWN)
            {
                this.Background = new System.Windows.Media.ImageBrush(BitmapPool.GetBitmap(mDownImageSrc));
            }
        }

        public override bool DoAction(ActionData action)
        {
            // Reports success for every action without doing anything.
            return true;
        }

        public bool OnAction(string eventString)
        {
            bool success = true;

            complateTimer.IsEnabled = false;
            complateTimer.IsEnabled = true;//重置倒计时

            if (eventString == "click")
            {
                // Click returns Handle's result and logs the program id and element name. Other
                // events return true.
                success = Handle(eventString);
                PlayerLog.InteractionInfo_WriteLog(cfg.LogSize, "button", element.DataProvider.ProgramID, mData["name"], new object[] { "click" });
            }
            else if (eventString == STATE_DOWN)
            {
                SetBackground(STATE_DOWN);
            }
            else if (eventString == STATE_UP)
            {
                SetBackground(STATE_UP);
            }

            return success;
        }
    }
}
