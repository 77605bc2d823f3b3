/*
 * Plays the element's media files one after another in a MediaPlayerControl, with a QR code image
 * laid over it in the same Grid. Prepare places and sizes that image from the location setting. It
 * also registers one QR bitmap per item in BitmapPool, keyed by the item's src. PlayFile plays the
 * item at index and shows its QR bitmap. The control's PlayOver event advances index and, after
 * the last item, asks the owner through OnComplate whether to stop or start over. Items whose file
 * is missing are skipped asynchronously.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Implements;
using System.ComponentModel;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.Other;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.QRCode
{
	/// <summary>
	/// 二维码播放控件
	/// </summary>
	[Description("qrcode")]
	public class QRCodeElementPlayer : BaseElementView, Core.IStatusable
	{
		private MediaPlayerControl media;

		/// <summary>
		/// The image is added to the Grid after the media control, so it is drawn on top of it.
		/// </summary>
		private Grid panel;

		/// <summary>
		/// 当前播放索引
		/// </summary>
		private int index;

		private ElementStatus CurrentStatus;

		private RendaDex.Media.Model.ProgramData.ElementData data;
		private string CurrentPlayItem;
        /// <summary>
        /// 图像控件
        /// </summary>
        private Image imgQrcode;
		/// <summary>
		/// 二维码播放控件
		/// </summary>
		public QRCodeElementPlayer()
		{
			panel = new Grid();
			base.Children.Add(panel);
			media = new MediaPlayerControl();
			media.Stretch = Stretch.Fill;
			panel.Children.Add(media);

			imgQrcode = new Image();
			imgQrcode.Stretch = Stretch.Fill;
			panel.Children.Add(imgQrcode);
			media.PlayOver += new PlayOverEventHandler(media_MediaEnded);
			this.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// isError is not used, so errors and normal ends both advance. With 3 items, ending item 2
		/// gives (2+1)%3 = 0, so OnComplate is asked; true stops here, and false plays item 0
		/// again.
		/// </summary>
		void media_MediaEnded(bool isError)
		{
			index += 1;
			index %= element.ElementData.Items.Count;
			bool completed = false;
			if (index == 0)
			{
				completed = element.OnComplate();
			}
			if (!completed)
			{
				PlayFile();
			}
		}

		private void PlayFile()
		{
			if (element == null)
			{
				return;
			}
			RendaDex.Media.Model.ProgramData.ItemData item = data.Items[index];
            foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (itemStatus.ID == CurrentPlayItem)
                {
                    itemStatus.Status = "WAITING";
                }
                if (itemStatus.ID == item["id"])
                {
                    itemStatus.Status = "PLAYING";
                }
            }
            CurrentPlayItem = item["id"];
            double volume = 100.0;
			// A missing or non-numeric volume means 100. The cast to int drops any fraction, e.g.
			// 55.9 becomes 55.
			if (!double.TryParse(item["volume"], out volume)) volume = 100.0;
			string filePath = item["src"];
			bool played = false;
			bool empty = true;
			if (!string.IsNullOrEmpty(filePath))
			{
				// The lookup uses the raw src, before slash conversion, because Prepare registered
				// the bitmap under that same string.
				imgQrcode.Source = BitmapPool.GetBitmap(filePath);

				filePath = filePath.Replace("/", "\\");

				string fileFull = element.DataProvider.FilePrefix + filePath;
				if (File.Exists(fileFull))
				{
					empty = false;
					media.Source = fileFull;
					media.Volume = (int)volume;
					media.Stretch = Stretch.Fill;
					media.Play();

					played = true;
				}
			}
			// Both flags change together, so this is true exactly when no file was started. The
			// skip is posted with BeginInvoke, so a run of missing files does not nest calls on
			// the stack.
			if (!played | empty)
			{
				Dispatcher.BeginInvoke(new Action(delegate
				{
					media_MediaEnded(true);
				}));
			}
		}

		public override void Prepare()
		{
			base.Prepare();

			data = element.ElementData;

           // Only the presence of 'l' and 't' matters: "lt" puts the code top-left, "rb" puts it
           // bottom-right, and any other text also gives bottom-right.
           string location = data["location"];
            //布局方位与媒体匹配
            if (location.IndexOf('l') >= 0)//左
            {
                this.imgQrcode.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else//右
            {
                this.imgQrcode.HorizontalAlignment = HorizontalAlignment.Right;
            }

            if (location.IndexOf('t') >= 0)//上
            {
                this.imgQrcode.VerticalAlignment = VerticalAlignment.Top;
            }
            else//下
            {
                this.imgQrcode.VerticalAlignment = VerticalAlignment.Bottom;
            }
            //高宽都为区域高度的1/4
            this.imgQrcode.Width = element.height/4;
            // Both sides use the height, so the code stays square, e.g. 100 by 100 for a height of
            // 400.
            this.imgQrcode.Height = element.height / 4;

            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (RendaDex.Media.Model.ProgramData.ItemData item in data.Items)
			{
				string src = item["src"];
				string url = item["url"];
				string rid = item["rid"];
                string text = string.Format("{0}?deviceId={1}&contentId={2}", url, element.DataProvider.DeviceID, rid);
				// The text follows the same url?deviceId=...&contentId=... pattern as the newer QR
				// player, but the pool key here is src.
				BitmapPool.RegisterBitmap(src, QRCodeGenerator.CreateQRCode(text, 12));
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus {
                    ID=item["id"],
                    Src=item["src"],
                    Status="WAITING"
                });
            }
        }
        /// <summary>
        /// 开始播放
        /// </summary>
        public override void Play()
		{
			if (data == null || data.Items == null || data.Items.Count == 0)
			{
				Dispatcher.BeginInvoke(new Action(delegate { element.EmptyComplate(); }));
				return;
			}
			if (CurrentState == PlayState.PLAYING)
			{
				return;
			}

			Dispatcher.Invoke(new Action(delegate
			{
				Visibility = Visibility.Visible;
				// Pause resumes the media where it stopped. Any other state starts the item at
				// index, which Stop leaves unchanged.
				if (CurrentState == PlayState.PAUSED)
				{
					media.Play();
				}
				else
				{
					PlayFile();
				}
				CurrentState = PlayState.PLAYING;
			}));
		}

		/// <summary>
		/// 暂停
		/// </summary>
		public override void Pause()
		{
			if (CurrentState == PlayState.PLAYING)
			{
				// Pausing the media control also pauses the sequence, since only its PlayOver
				// event advances index.
				media.Pause();
				CurrentState = PlayState.PAUSED;
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public override void Stop()
		{
            // Status entries are reset on every call, but the media is only stopped when it was
            // playing or paused.
            ResetPlayStatus(ref CurrentStatus);

            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
			{
				Visibility = Visibility.Hidden;
				media.Stop();
				CurrentState = PlayState.STOPED;
			}
		}
		public override void Release()
		{
			Stop();
			base.Release();
		}
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
