/*
 * Shows an element's pictures one at a time on a DispatcherTimer, with an optional thumbnail strip
 * below them and touch swipes that step through them. Prepare reads the element data and the
 * gallery flag. Play sizes the strip and may move the picture and the strip into popups placed in
 * screen coordinates. ShowPicture starts each transition and rearms the timer, and a tick advances
 * the index and reports each full pass to the element. Swipes, strip clicks and ticks all change
 * the shared index and go through ShowPicture, which also marks the current item's status as
 * PLAYING. When any item path contains "deviceid", each shown image is swapped for a file named
 * after the device in the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System.ComponentModel;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Util;
namespace RendaDex.Media.PlayerComponent.Picture
{
    /// <summary>
    /// 图片播放元素
    /// </summary>
    /// 
    [Description("picture")]
    public class PicturePlayer : BaseElementView, Core.IStatusable
    {
        /// <summary>
        /// 当前画面的状态
        /// </summary>
        private ElementStatus CurrentStatus;
        /// <summary>
        /// Drives the slideshow: ShowPicture sets its interval to the shown item's length and
        /// starts it, a tick moves to the next item, and a touch pauses it.
        /// </summary>
        private DispatcherTimer timer;
        private List<string> srcList = new List<string>();
        /// <summary>
        /// Set by Prepare. The handlers divide by data.Items.Count, so they assume Prepare has run
        /// and Play has seen a non-empty list.
        /// </summary>
        ElementData data;
        /// <summary>
        /// 图片播放主面板
        /// </summary>
        private Grid MainPanel;
        /// <summary>
        /// 图片播放框
        /// </summary>
        private PictureControl picture;
        /// <summary>
        /// 图片列表控件
        /// </summary>
        private GalleryControl Gallery;

        /// <summary>
        /// 缩放比例
        /// </summary>
        const int Scale = 5;

        /// <summary>
        /// 是否有事件触发
        /// </summary>
        private bool IsTouch = false;
        /// <summary>
        /// 触摸事件是否产生有效控制
        /// </summary>
        private bool IsTouchValid = false;
        /// <summary>
        /// 是否显示图片列表
        /// </summary>
        private bool IsGallery = false;
        /// <summary>
        /// Prefix from the data provider that is put in front of each relative src path before any
        /// file check.
        /// </summary>
        string mFilePrefix;
        public PicturePlayer()
        {
            // A popup stays on screen apart from this element, so the popups are closed when the
            // element hides or unloads.
            this.IsVisibleChanged += PicturePlayer_IsVisibleChanged;
            this.Unloaded += PicturePlayer_Unloaded;

            MainPanel = new Grid();
            MainPanel.RowDefinitions.Add(new RowDefinition());
            MainPanel.RowDefinitions.Add(new RowDefinition());
            // Row 0 gets 5 star and row 1 keeps the default 1 star, so the picture takes five
            // sixths of the height and the strip one sixth. Prepare zeroes row 1 when there is no
            // strip.
            MainPanel.RowDefinitions[0].Height = new GridLength(Scale, GridUnitType.Star);
            Children.Add(MainPanel);

            //添加图片播放控件
            picture = new PictureControl();
            // A swipe steps the index, and the start and end of a touch pause and resume the
            // timer.
            picture.PictureIndexChanged += picture_PictureIndexChanged;
            picture.TouchStarting += picture_TouchStarting;
            picture.TouchCompleted += picture_TouchCompleted;
            MainPanel.Children.Add(picture);

            Gallery = new GalleryControl();
            Gallery.IndexChanged += Gallery_IndexChanged;
            MainPanel.Children.Add(Gallery);
            Grid.SetRow(Gallery, 1);

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            index = 0;
        }

        private void PicturePlayer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unlike the visibility handler, this also detaches the child and drops the popup, so
            // the next Play gets a fresh one from GetPopup.
            if (picturePopup != null)
            {
                picturePopup.IsOpen = false;
                picturePopup.Child = null;
                picturePopup = null;
            }

            if (galleryPopup != null)
            {
                galleryPopup.IsOpen = false;
                galleryPopup.Child = null;
                galleryPopup = null;
            }
        }

        private void PicturePlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only closes the popups. They keep their children and are reopened by w_Activated
            // once the element is visible again, or by the next Play.
            if ((bool)e.NewValue == false)
            {
                if (picturePopup != null)
                {
                    picturePopup.IsOpen = false;
                }
                if (galleryPopup != null)
                {
                    galleryPopup.IsOpen = false;
                }
            }
        }

        private void picture_TouchCompleted()
        {
            // Only a touch that actually stopped a running timer restarts it, with a fixed 30 s
            // hold on the touched picture. A touch while the timer was off leaves it off.
            if (IsTouchValid)
            {
                timer.Interval = TimeSpan.FromSeconds(30);
                timer.IsEnabled = true;
            }
            IsTouchValid = false;

        }

        private void picture_TouchStarting()
        {
            // Records that the timer was running, so TouchCompleted knows to restart it.
            if (timer.IsEnabled)
            {
                timer.IsEnabled = false;
                IsTouchValid = true;
            }
        }

        void picture_PictureIndexChanged(int span)
        {
            // Adding Count keeps a backward step non-negative: with 4 items at index 0 and span
            // -1, (0 - 1 + 4) % 4 = 3.
            index = (index + span + data.Items.Count) % data.Items.Count;
            // Makes the following ShowPicture hold this picture for 30 s instead of its own
            // length.
            IsTouch = true;
            // A forward step slides right to left and a backward one left to right.
            if (span > 0)
            {
                ShowPicture("r2l");
            }
            else
            {
                ShowPicture("l2r");
            }
            if (IsGallery)
            {
                // Keeps the strip's selection in step with the swiped picture.
                Gallery.SetImageIndex(index);
            }

        }

        private void Gallery_IndexChanged(int index)
        {
            // The strip's index is wrapped by the item count. No slide type is given, so the
            // item's own animation is used.
            this.index = index % data.Items.Count;
            ShowPicture();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Reaching index 0 means a full pass has ended and the element is told: with 3 items,
            // a tick at index 2 gives 0 and calls OnComplate.
            index++;
            index %= data.Items.Count;
            bool complateFlag = false;
            if (index == 0)
            {
                complateFlag = element.OnComplate();
            }
            // If the element reports completion, or there is only one item, nothing new is shown.
            // The timer is not stopped here, so with one item every tick calls OnComplate again.
            if (!complateFlag && data.Items.Count > 1)
            {
                ShowPicture();
                if (IsGallery)
                {
                    Gallery.SetImageIndex(index);
                }
            }
        }
        /// <summary>
        /// 获取没有问题的图片
        /// </summary>
        /// <returns></returns>
        List<string> GetDeviceIDPics()
        {
            // Collects at most one path. It takes the first existing item whose path contains
            // "deviceid" and whose folder also holds a file named DeviceName followed by DeviceID
            // with the same extension, and the loop stops at that match.
            List<string> srcLists = new List<string>();
            int len = data.Items.Count;
            mFilePrefix = element.DataProvider.FilePrefix;
            for (int i = 0; i < len; i++)
            {
                // Slashes become backslashes for the Windows file checks. The relative path is
                // lowercased before the test, so any casing of "deviceid" matches.
                string filePath = data.Items[i]["src"].Replace("/", "\\");
                if (string.IsNullOrEmpty(filePath))
                {
                    continue;
                }
                string fullPath = mFilePrefix + filePath;
                if (File.Exists(fullPath))
                {
                    filePath = filePath.ToLower();
                    if (!filePath.Contains("deviceid"))
                    {
                        continue;
                    }
                    string diretory = Path.GetDirectoryName(fullPath);
                    string extention = Path.GetExtension(fullPath);
                    // For a device named A with id 7 and a .jpg item, the file looked up is A7.jpg
                    // in the item's folder.
                    string newFileName = string.Format("{0}{1}{2}", element.DataProvider.DeviceName, element.DataProvider.DeviceID, extention);
                    if (File.Exists(Path.Combine(diretory, newFileName)))
                    {
                        filePath = Path.Combine(diretory, newFileName);
                        srcLists.Add(filePath);
                        break;
                    }
                }
            }
            return srcLists;
        }

        /// <summary>
        /// Returns true as soon as one non-empty src contains "deviceid" in any case. This switches
        /// the strip, popup, z-order and status logic to the per-device image.
        /// </summary>
        private bool CanLoadALL(ElementData data)
        {
            int len = data.Items.Count;

            for (int i = 0; i < len; i++)
            {
                string src = data.Items[i]["src"].Replace("/", "\\");
                if (string.IsNullOrEmpty(src))
                {
                    continue;
                }

                src = src.ToLower();
                if (src.Contains("deviceid"))
                {
                    return true;
                }
            }

            return false;
        }

        public override void Prepare()
        {
            CurrentPlayItem = "";
            data = element.ElementData;
            // A missing or unparseable gallery value leaves IsGallery false.
            bool.TryParse(data["gallery"], out IsGallery);
            mFilePrefix = element.DataProvider.FilePrefix;
            int len = data.Items.Count;
            if (IsGallery)
            {
                List<string> srcLists = new List<string>();
                // In device mode the strip holds only the matched device image, or nothing if
                // there is none. Otherwise it gets every item's full path with no existence check.
                if (CanLoadALL(data))
                {
                    srcLists.AddRange(GetDeviceIDPics());
                }
                else
                {
                    for (int i = 0; i < len; i++)
                    {
                        string filePath = data.Items[i]["src"].Replace("/", "\\");
                        srcLists.Add(mFilePrefix + filePath);
                    }
                }
                Gallery.ImageSrcs = srcLists;
            }
            else
            {
                // Without a strip, row 1 collapses so the picture fills the panel.
                MainPanel.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
            }
            this.CurrentStatus = new ElementStatus();
            this.CurrentStatus.ID = data["id"];
            this.CurrentStatus.Typename = data["type"];
            foreach (var item in data.Items)
            {
                // One WAITING status per item; ShowPicture later marks the current one PLAYING for
                // GetStatus.
                this.CurrentStatus.ProgramChildNodeAttrs.Add(
                    new ElementItemStatus { ID = item["id"], Src = item["src"], Status = "WAITING" });
            }

            bool top = false;
            bool.TryParse(data["topmost"], out top);
            //如果图片或者图片列表需要同步置顶的情况
            if (top || CanLoadALL(data))
            {
                // Raises the element over its siblings when it is topmost or in device mode, the
                // same cases in which Play moves the picture into a popup.
                Panel.SetZIndex(this, ElementZIndex.TopMask);
            }

        }
        public override void Play()
        {
            //根据当前数据项创建元素
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // An empty element still completes, but later through the dispatcher, so this Play
                // returns before the completion is reported.
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    element.EmptyComplate();
                });
                return;
            }
            // A second Play while playing does nothing, so the popups and the timer are not set up
            // twice.
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == Implements.PlayState.NONE)
            {
                if (IsGallery)
                {
                    Gallery.PanelWidth = this.Width;
                    // Each thumbnail is a fifth of the width and a sixth of the height, which
                    // matches the 5:1 row split.
                    Gallery.ImageSize = new Size(this.Width / Scale, this.Height / 6);
                    Gallery.LoadImage();
                }
            }
            else if (CurrentState == Implements.PlayState.STOPED)
            {
                if (IsGallery)
                {
                    // After a Stop the strip is only moved back; the images loaded on the first
                    // Play are kept.
                    Gallery.MoveToTop();
                }
            }

            // Popup offsets are screen coordinates, so the element's position is added to the
            // window's Left and Top.
            Window w = Window.GetWindow(this);

            // A topmost strip leaves the grid and goes into a popup along the bottom of the
            // element's area, as tall as one thumbnail.
            if (IsGallery && TopMost() && Gallery != null)
            {
                MainPanel.Children.Remove(Gallery);
                galleryPopup = GetPopup(galleryPopup);
                galleryPopup.Width = element.width;
                galleryPopup.Height = Gallery.ImageSize.Height;
                galleryPopup.HorizontalOffset = w.Left + element.x;
                galleryPopup.VerticalOffset = w.Top + element.y + (element.height - Gallery.ImageSize.Height);
                galleryPopup.Child = Gallery;
                galleryPopup.IsOpen = true;

                // Removing before adding keeps a single Activated subscription across repeated
                // Play calls, because delegates to the same method compare equal.
                w.Activated -= new EventHandler(w_Activated);
                w.Activated += new EventHandler(w_Activated);
            }

            // Device mode puts the picture into its own popup even when topmost is off.
            if (TopMost() || CanLoadALL(data))
            {
                MainPanel.Children.Remove(picture);
                picturePopup = GetPopup(picturePopup);
                //进度条设置成置顶图片的展现效果
                picturePopup.Width = element.width;
                // When the strip also sits in a popup, the picture popup stops above the strip's
                // height so the two do not overlap.
                if (IsGallery && TopMost() && Gallery != null)
                {
                    picturePopup.Height = element.height - Gallery.ImageSize.Height;
                }
                else
                {
                    picturePopup.Height = element.height;
                }
                picturePopup.HorizontalOffset = w.Left + element.x;
                picturePopup.VerticalOffset = w.Top + element.y;
                picturePopup.Child = picture;
                picturePopup.IsOpen = true;

                w.Activated -= new EventHandler(w_Activated);
                w.Activated += new EventHandler(w_Activated);
            }

            // Shows the picture at the current index: 0 on a first Play or after Stop, and
            // unchanged after Pause.
            ShowPicture();
            Gallery.IsPause = false;
            Visibility = Visibility.Visible;

            base.Play();
        }

        /// <summary>
        /// Closing and reopening each popup while the element is visible puts it back on top after
        /// the window is activated.
        /// </summary>
        void w_Activated(object sender, EventArgs e)
        {
            if (galleryPopup != null && IsVisible)
            {
                galleryPopup.IsOpen = false;
                galleryPopup.IsOpen = true;
            }
            if (picturePopup != null && IsVisible)
            {
                picturePopup.IsOpen = false;
                picturePopup.IsOpen = true;
            }
        }
        /// <summary>
        /// Position in data.Items of the picture shown; the tick, swipe and strip handlers all
        /// change it.
        /// </summary>
        int index = 0;
        string CurrentPlayItem = "";
        void ShowPicture(string sliderType = "")
        {
            try
            {
                // The timer is stopped first so a pending tick cannot move the index while this
                // picture is set up. It is started again at the end with the new interval.
                timer.IsEnabled = false;
                ItemData item = data.Items[index];

                bool gallAll = CanLoadALL(data);
                string src = item["src"];



                CurrentPlayItem = item["id"];
                foreach (var itemStatus in CurrentStatus.ProgramChildNodeAttrs)
                {
                    if (gallAll)
                    {
                        // In device mode the PLAYING mark goes to the status whose src names the
                        // device's .png file in the same folder, so only a .png device file can be
                        // marked.
                        string filePath = Path.Combine(Path.GetDirectoryName(itemStatus.Src), string.Format("{0}{1}{2}", element.DataProvider.DeviceName, element.DataProvider.DeviceID, ".png"));
                        if (itemStatus.Src.ToLower() == filePath.Replace("\\", "/").ToLower())
                        {
                            itemStatus.Status = "PLAYING";
                        }
                        else
                        {
                            itemStatus.Status = "WAITING";
                        }
                    }
                    else
                    {
                        // Otherwise the status with the current item's id is marked.
                        if (itemStatus.ID == CurrentPlayItem)
                        {
                            itemStatus.Status = "PLAYING";
                        }
                        else
                        {
                            itemStatus.Status = "WAITING";
                        }
                    }
                }
                int length = 5;
                // A missing or non-numeric len falls back to 5 s.
                if (!int.TryParse(item["len"], out length))
                {
                    length = 5;
                }
                bool isPlay = false;


                if (!string.IsNullOrEmpty(src))
                {
                    string srcPath = src;
                    src = src.Replace("/", "\\");
                    src = mFilePrefix + src;
                    if (File.Exists(src))
                    {
                        // In device mode the item's own file only has to exist. What is shown is
                        // the device-named file beside it, or an empty path when that file is
                        // missing.
                        if (CanLoadALL(data))
                        {
                            string dicrectory = Path.GetDirectoryName(src);
                            string extention = Path.GetExtension(src);
                            string newFileName = Path.Combine(dicrectory, string.Format("{0}{1}{2}", element.DataProvider.DeviceName, element.DataProvider.DeviceID, extention));
                            if (File.Exists(newFileName))
                            {
                                src = newFileName;
                            }
                            else
                            {
                                src = string.Empty;
                            }
                        }
                        picture.ResetMatrix();
                        // Timer ticks and strip clicks pass no slide type and use the item's
                        // animation; swipes pass r2l or l2r.
                        if (sliderType == "")
                        {
                            picture.BeginTransition(src, item["animation"]);
                        }
                        else
                        {
                            picture.BeginTransition(src, sliderType, gallAll);
                        }
                        // After a swipe the new picture is held for 30 s. The flag is then cleared
                        // so the next picture uses its own length.
                        if (IsTouch == true)
                        {
                            length = 30;
                            IsTouch = false;
                        }
                        timer.Interval = TimeSpan.FromSeconds(length);
                        isPlay = true;
                        // The play log gets the relative path and the hold time in milliseconds,
                        // for example 5 s as 5000.
                        PlayerLog.Statistic_WriteLog(cfg.LogSize, "picture", element.DataProvider.ProgramID, srcPath, length * 1000);

                    }

                }

                // A blank src or a missing file is passed over after 5 s, because the timer still
                // runs and its tick moves on.
                if (!isPlay)
                {
                    timer.Interval = TimeSpan.FromSeconds(5);
                }
                timer.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void Pause()
        {
            base.Pause();
            // Pause stops the strip and the timer. A later Play shows the current picture again
            // and restarts the timer.
            Gallery.IsPause = true;
            timer.Stop();
        }

        public override void Stop()
        {
            // Statuses are reset and index returns to 0, so the next Play starts from the first
            // picture.
            ResetPlayStatus(ref CurrentStatus);
            base.Stop();
            timer.Stop();
            this.Visibility = Visibility.Hidden;
            index = 0;
        }

        public override void Release()
        {
            // Stops first, so the timer is halted and the element hidden before the base release.
            this.Stop();
            base.Release();
        }

        public override void DoDraw()
        {
        }

        public override bool TopMost()
        {
            // False when there is no element data or when the topmost value is missing or not a
            // bool.
            bool top = false;
            if (element != null && element.ElementData != null)
            {
                bool.TryParse(element.ElementData["topmost"], out top);
            }
            return top;
        }


        public ElementStatus GetStatus()
        {
            return this.CurrentStatus;
        }

        /// <summary>
        /// Created on demand by GetPopup during Play and dropped on Unloaded.
        /// </summary>
        private Popup galleryPopup;
        private Popup picturePopup;

        private Popup GetPopup(Popup popup)
        {
            if (popup == null)
            {
                popup = new Popup();
                // StaysOpen keeps a click elsewhere from closing the popup. Absolute placement
                // makes the offsets set in Play screen coordinates.
                popup.StaysOpen = true;
                popup.Placement = PlacementMode.Absolute;
                popup.AllowsTransparency = true;
                popup.Opacity = 0;
                popup.PopupAnimation = PopupAnimation.Fade;
            }
            return popup;
        }

    }
}
