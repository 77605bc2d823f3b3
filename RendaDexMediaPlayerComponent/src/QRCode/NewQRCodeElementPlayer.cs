/*
 * Shows a single QR code image for the element. Prepare builds a QR bitmap for each item from its
 * url plus deviceId and contentId query parameters, registers it in BitmapPool under that url, and
 * adds a WAITING status entry. Play then shows the bitmap of the first item only. There is no
 * timer, media or advancing, so later items are prepared but never displayed.
 */
using System;
using System.Linq;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System.ComponentModel;
using System.Windows;
using RendaDex.Media.Constant;
using System.Windows.Controls;
using System.Windows.Media;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.PlayerComponent.QRCode
{
	/// <summary>
	/// 新版二维码
	/// </summary>
	[Description("newqrcode")]
	public class NewQRCodeElementPlayer : BaseElementView, IStatusable
	{
		private ElementStatus CurrentStatus;

		private RendaDex.Media.Model.ProgramData.ElementData data;

		/// <summary>
		/// 图像控件
		/// </summary>
		private Image imgQrcode;
		private string CurrentPlayItem;

		/// <summary>
		/// 二维码播放控件
		/// </summary>
		public NewQRCodeElementPlayer()
		{
			this.imgQrcode = new Image();
			imgQrcode.Stretch = Stretch.Uniform;
			Children.Add(this.imgQrcode);
			this.Visibility = Visibility.Hidden;
		}

		public override void Prepare()
		{
			data = element.ElementData;
			CurrentStatus = new ElementStatus();
			CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
			foreach (RendaDex.Media.Model.ProgramData.ItemData item in data.Items)
			{
				string url = item["url"];
				string rid = item["rid"];
                // For url U, device D and rid R, the encoded text is U?deviceId=D&contentId=R.
                string text = string.Format("{0}?deviceId={1}&contentId={2}", url, element.DataProvider.DeviceID, rid);
				// The pool key is the url, which Play uses again to look the bitmap up.
				BitmapPool.RegisterBitmap(url, QRCodeGenerator.CreateQRCode(text, 12));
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

			// Invoke runs the body synchronously on the UI thread, so Play may be called from
			// another thread and returns after the image is set.
			Dispatcher.Invoke(new Action(delegate
			{
				Visibility = Visibility.Visible;
				// The image is assigned only while the state still has the enum's default value.
				// Replaying after Pause or Stop reuses the image already set.
				if (CurrentState == default(PlayState))
				{
					RendaDex.Media.Model.ProgramData.ItemData item = data.Items.FirstOrDefault();
					if (item != null)
					{
						string src = item["url"];
						imgQrcode.Source = BitmapPool.GetBitmap(src);
						foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
						{
							// Puts the previously playing item back to WAITING, which finds no
							// match on the first run when CurrentPlayItem is null, and marks the
							// first item PLAYING.
							if (itemStatus.ID == CurrentPlayItem)
							{
								itemStatus.Status = "WAITING";
							}
							if(itemStatus.ID==item["id"])
							{
								itemStatus.Status = "PLAYING";
							}
						}
						CurrentPlayItem = item["id"];
					}
				}
				Visibility = Visibility.Visible;
				CurrentState = PlayState.PLAYING;
			}));
		}

		/// <summary>
		/// 暂停
		/// </summary>
		public override void Pause()
		{
			// Only the state changes; the image stays visible.
			if (CurrentState == PlayState.PLAYING)
			{
				CurrentState = PlayState.PAUSED;
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public override void Stop()
		{
			if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
			{
				Visibility = Visibility.Hidden;
				CurrentState = PlayState.STOPED;
			}
		}
		public override void Release()
		{
            // The status is reset before stopping, so it happens on every Release regardless of
            // state.
            ResetPlayStatus(ref CurrentStatus);
            Stop();
			base.Release();
		}
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
