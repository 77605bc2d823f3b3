/*
 * Shows documents that were pre-rendered into folders of PNG pages, one page at a time, by
 * swapping each page into a transition element. A DispatcherTimer, mouse clicks and touches all
 * call NextPage. NextPage steps picindex through the current document's pages and, past the last
 * one, hands over to NextWord. NextWord logs the finished item and moves index to the next
 * document. LoadInitialize loads a document's folder, shows its first page and sets the timer
 * interval. Prepare supplies the item list, status records and path prefix; without it Play finds
 * no data and reports the element as empty.
 */
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.PPT
{
	[Description("document")]
	public class PPTPlayer : BaseElementView, RendaDex.Media.PlayerComponent.Core.IStatusable
	{
		private TransitionFactory transitionFactory;

		private TransitionElement mTransition;

		private RendaDex.Media.Model.Other.ElementStatus CurrentStatus;

		private RendaDex.Media.Model.ProgramData.ElementData data;

		/// <summary>
		/// Position of the current document in data.Items. Stop keeps it, so a later Play reloads
		/// the same document.
		/// </summary>
		private int index;

		/// <summary>
		/// Index of the next page to show, not the one on screen: LoadInitialize shows page 0 and
		/// then sets this to 1.
		/// </summary>
		private int picindex;

		private System.Windows.Threading.DispatcherTimer SwitchTimer;

		private string mFilePrefix;

		private string fileSrc;

		/// <summary>
		/// Page count of the current document, or 0 when its folder is missing or empty; NextPage
		/// compares picindex against it.
		/// </summary>
		private int fileLength;

		/// <summary>
		/// Cache of PNG listings keyed by folder path. Each folder is listed once, so pages added
		/// to it afterwards are not picked up.
		/// </summary>
		private Dictionary<string, string[]> documnetFiles = new Dictionary<string, string[]>();

		private string tranType;
		private string CurrentPlayItem;

		/// <summary>
		/// PPT文档
		/// </summary>
		public PPTPlayer()
		{
			SwitchTimer = new System.Windows.Threading.DispatcherTimer();
			SwitchTimer.Tick += SwitchTimer_Tick;
			this.transitionFactory = new RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils.TransitionFactory();
			this.mTransition = new RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls.TransitionElement();
			this.mTransition.Content = new Image();
			Children.Add(mTransition);
			// A click or touch turns the page at once. Because ShowPicture restarts the timer, the
			// next automatic switch then comes a full interval later.
			this.TouchUp += PPTPlayer_TouchUp;
			this.MouseLeftButtonUp += PPTPlayer_MouseLeftButtonUp;
			CurrentState = PlayState.NONE;
		}

		private void PPTPlayer_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.NextPage();
		}

		private void PPTPlayer_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
		{
			this.NextPage();
		}

		/// <summary>
		/// 显示下一张图片
		/// </summary>
		private void ShowPicture()
		{
			// Stopping here and starting again at the end gives every shown page a full interval
			// before the next tick.
			SwitchTimer.Stop();
			if (!string.IsNullOrEmpty(fileSrc))
			{
				var fileName = this.GetDocumnetFiles(fileSrc + ".convert");
				if (fileName.Length > 0)
				{
					// An index past the last page hands over to NextPage, which moves on to the
					// next document.
					if (picindex > fileName.Length - 1)
					{
						NextPage();
					}
					else
					{
						//显示失败的页面由定时器切到下一页
						BeginTransition(fileName[picindex], tranType);
					}
				}
			}
			SwitchTimer.Start();
		}

		private bool BeginTransition(string imgSrc, string type)
		{
			// Returns false only when building the image or the transition throws; the caller then
			// tries to advance.
			try
			{
				var imgTrans = new Image();
				RenderOptions.SetBitmapScalingMode(imgTrans, BitmapScalingMode.HighQuality);
				imgTrans.Tag = imgSrc;
				imgTrans.Stretch = Stretch.Fill;
				imgTrans.Source = GetImageSource_FromFile(imgSrc);
				mTransition.Transition = transitionFactory.CreateTransition(type);
				mTransition.Content = imgTrans;
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				// Runs after every page change, whether it succeeded or failed.
				RendaDex.Media.Constant.system_clear.FlushMemory();
			}
		}

		/// <summary>
		/// 获取图片资源
		/// </summary>
		/// <param name="imgsrc"></param>
		/// <returns></returns>
		private ImageSource GetImageSource_FromFile(string imgsrc)
		{
			try
			{
				System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				RenderOptions.SetBitmapScalingMode(bitmapImage, BitmapScalingMode.HighQuality);
				bitmapImage.BeginInit();
				// OnLoad reads the whole file during EndInit so no file stream stays open. Freeze
				// makes the bitmap read-only so it can be shared across threads.
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				// The Uri needs an absolute path; LoadInitialize builds it from the file prefix.
				// Any failure yields null instead of an exception.
				bitmapImage.UriSource = new Uri(imgsrc);
				bitmapImage.EndInit();
				bitmapImage.Freeze();
				return bitmapImage;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Trace with three pages: LoadInitialize shows page 0 and sets picindex to 1. The next two
		/// ticks show pages 1 and 2, leaving picindex at 3. The tick after that finds 3 &gt;= 3,
		/// resets picindex and calls NextWord. With fileLength 0, the first tick goes straight to
		/// the next document.
		/// </summary>
		private void NextPage()
		{
			if (picindex >= fileLength)
			{
				picindex = 0;
				NextWord();
			}
			else
			{
				ShowPicture();
				picindex++;
			}
		}

		/// <summary>
		/// Returns 0 for null, non-numeric or out-of-range text instead of throwing.
		/// </summary>
		public int IntParse(string s)
		{
			try { return int.Parse(s); }
			catch { return 0; }
		}

		private void NextWord()
		{
			// Wrapping first keeps index valid even if the item count has changed.
			index %= data.Items.Count;

			RendaDex.Media.Model.ProgramData.ItemData item = data.Items[index];
			CurrentPlayItem = item["id"];
			int playTime = IntParse(item["len"]);

			string src = item["src"];
			// Logs the document just finished, passing its len value multiplied by 1000.
			RendaDex.Media.Constant.PlayerLog.Statistic_WriteLog(
							   cfg.LogSize,
							   "document",
							   element.DataProvider.ProgramID,
							   src, playTime * 1000);
			index++;
			// Prepare sets data to element.ElementData, so this count matches the list indexed
			// above.
			index %= element.ElementData.Items.Count;
			bool completed = false;
			// Wrapping to 0 means the whole list has played. If OnComplate then returns true,
			// LoadInitialize is not called.
			if (index == 0)
			{
				completed = element.OnComplate();
			}
			if (!completed)
			{
				LoadInitialize();
			}
		}

		private void SwitchTimer_Tick(object sender, EventArgs e)
		{
			NextPage();
		}



		/// <summary>
		/// 开始播放
		/// </summary>
		private void LoadInitialize()
		{
			if (SwitchTimer != null)
			{
				SwitchTimer.Stop();
			}
			// Marks this item PLAYING and every other item WAITING.
			RendaDex.Media.Model.ProgramData.ItemData item = data.Items[index];
			CurrentPlayItem = item["id"];
			foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
			{
				if (itemStatus.ID == CurrentPlayItem)
				{
					itemStatus.Status = "PLAYING";
				}
				else
				{
					itemStatus.Status = "WAITING";
				}
			}
			string src = item["src"];

			tranType = item["animation"];
			//文档不存在或未转换时,5秒后切到下一个文档
			fileLength = 0;
			// These defaults apply when the folder is absent: with fileLength 0 and a 5-second
			// interval, the next tick skips straight to the following document.
			SwitchTimer.Interval = TimeSpan.FromSeconds(5);
			//必须存在文档内容 并且确保文档已经转换成功.
			if (!string.IsNullOrEmpty(src))
			{
				src = mFilePrefix + src;
				src = src.Replace("/", "\\");

				// fileSrc keeps the path without the .convert suffix. ShowPicture appends the
				// suffix again to reach the same cached listing.
				fileSrc = src;
				src += ".convert";
				//如果转换文档存在情况下
				if (Directory.Exists(src))
				{
					string[] fileName = this.GetDocumnetFiles(src);
					if (fileName.Length > 0)
					{
						fileLength = fileName.Length;
						int interval = 0;
						// A missing or non-integer interval falls back to 5 seconds.
						if (!int.TryParse(item["interval"], out interval))
							interval = 5;
						picindex = 0;
						//show pic
						if (!BeginTransition(fileName[picindex], tranType))
						{
							// If page 0 fails to load, NextPage retries it through ShowPicture and
							// then advances picindex to 1.
							NextPage();
						}
						else
						{
							picindex++;
						}

						// Capping at int.MaxValue / 1000 (2147483 seconds) keeps the interval in
						// milliseconds within int range.
						if (interval > int.MaxValue / 1000)
						{
							interval = int.MaxValue / 1000;
						}
						SwitchTimer.Interval = TimeSpan.FromSeconds(interval);
					}
				}
			}
			SwitchTimer.Start();
		}

		public override void Prepare()
		{
			// Builds one WAITING status entry per item and captures the file prefix that
			// LoadInitialize puts in front of each src.
			data = element.ElementData;
            CurrentStatus = new RendaDex.Media.Model.Other.ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (RendaDex.Media.Model.ProgramData.ItemData item in data.Items)
			{
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["src"],
                    Status = "WAITING"
                });
            }

			CurrentState = PlayState.PREPARED;

			this.mFilePrefix = element.DataProvider.FilePrefix;
		}
		/// <summary>
		/// 开始播放
		/// </summary>
		public override void Play()
		{
			if (data == null || data.Items == null || data.Items.Count == 0)
			{
				// Posted with BeginInvoke so the empty-completion callback runs after Play has
				// returned.
				Dispatcher.BeginInvoke(new Action(delegate { element.EmptyComplate(); }));
				return;
			}
			if (CurrentState == PlayState.PLAYING)
			{
				return;
			}
			Visibility = Visibility.Visible;
			// Resuming from pause only restarts the timer and keeps the shown page. Any other
			// state reloads the document at index from its first page.
			if (CurrentState != PlayState.PAUSED)
			{
				LoadInitialize();
			}
			else
			{
				SwitchTimer.Start();
			}
			CurrentState = PlayState.PLAYING;
		}

		/// <summary>
		/// 暂停
		/// </summary>
		public override void Pause()
		{
			// Only the timer stops; the current page stays on screen.
			if (CurrentState == PlayState.PLAYING)
			{
				SwitchTimer.Stop();
				CurrentState = PlayState.PAUSED;
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public override void Stop()
		{
            // The status list is reset on every call, even when nothing is playing. picindex
            // returns to 0, but index is kept.
            ResetPlayStatus(ref CurrentStatus);

            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
			{
                SwitchTimer.Stop();
				Visibility = Visibility.Collapsed;
				picindex = 0;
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

        /// <summary>
        /// Pages appear in the order Directory.GetFiles returns, which is not sorted here. Callers
        /// reach this only for folders LoadInitialize found to exist, so later calls are served
        /// from the cache.
        /// </summary>
        private string[] GetDocumnetFiles(string src)
        {
            string[] files;

            if (documnetFiles.ContainsKey(src))
            {
                files = documnetFiles[src];
            }
            else
            {
                files = System.IO.Directory.GetFiles(src, "*.png");
                documnetFiles.Add(src, files);
            }

            return files;
        }

		private static ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
	}
}
