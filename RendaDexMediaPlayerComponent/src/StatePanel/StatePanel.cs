/*
 * Shows one child element at a time over the panel's own area. It switches children on "next",
 * "previous" and "setState" actions and on ReturnHome. A switch screenshots the panel, lays that
 * picture above everything, releases the old child, and prepares and plays the new one. It then
 * runs a transition on the picture to reveal the new child. IsTrinsing blocks further switches
 * until that overlay is removed. Children report their completion to the panel, which forwards it
 * to its own element.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Constant;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using RendaDex.Media.Model.ProgramData;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RendaDex.Media.PlayerComponent.StatePanel
{
    [Description("statepanel")]
	public class StatePanel : BaseElementView, OnComplateListener
	{
		/// <summary>
		/// -1 means no child shown yet. Because ChangeToIndex ignores a switch to the current
		/// index, Play resets this to -1 so child 0 is loaded again.
		/// </summary>
		private int CurrentIndex = -1;

		private Element activeChild;

		/// <summary>
		/// True while the screenshot overlay is up; switch requests made meanwhile are dropped, not
		/// queued.
		/// </summary>
		private bool IsTrinsing = false;

		private TransitionFactory transitionFactory;

		public StatePanel()
		{
			transitionFactory = new TransitionFactory(EmTransitionType.Walkoff);
		}

		public override void Prepare()
		{
			// Every child gets the panel's position and size and reports completion to this
			// panel's OnComplate.
			foreach (Element child in element.Children)
			{
				child.x = element.x;
				child.y = element.y;
				child.width = element.width;
				child.height = element.height;
				child.SetComplateListener(this);
			}
			base.Prepare();
		}

		public void ReturnHome()
		{
			if (element.Children.Count > 0)
			{
				ChangeToIndex(0);
				// Starts ReturnTimeListener only if it is not already running.
				if (!ReturnTimeListener.IsRunning)
				{
					ReturnTimeListener.StartThInterval();
				}
			}
		}

		public override void Play()
		{
			if (element.Children.Count == 0)
			{
				Dispatcher.BeginInvoke(new Action(delegate { element.EmptyComplate(); }));
			}
			else
			{
				if (CurrentState == PlayState.PLAYING)
				{
					return;
				}

				// Resuming continues the active child; otherwise playback restarts at child 0.
				if (CurrentState == PlayState.PAUSED && activeChild != null)
				{
					activeChild.Play();
				}
				else
				{
					CurrentIndex = -1;
					ChangeToIndex(0);
				}

				Visibility = Visibility.Visible;
				base.Play();
			}
		}

		public override void Pause()
		{
			if (CurrentState == PlayState.PLAYING)
			{
				if (activeChild != null)
				{
					activeChild.Pause();
				}
				base.Pause();
			}
		}

		public override void Release()
		{
			// Only the active child is released here; children replaced earlier were already
			// released by ChangeToIndex.
			if (activeChild != null)
			{
				activeChild.Release();
			}

			base.Release();
		}

		public override void Stop()
		{
			if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
			{
				if (activeChild != null)
				{
					activeChild.Stop();
				}

				Visibility = Visibility.Hidden;
				base.Stop();
			}
		}

		public override bool DoAction(ActionData action)
		{
			//当有操作时，更新超时回到首页的时间
			ReturnTimeListener.ResetReturnTime();

			if (action["action"] == "next")
			{
				// Wrapping happens in ChangeToIndex: with 4 children, next from 3 gives 0 and
				// previous from 0 gives 3.
				int destIndex = CurrentIndex + 1;
				ChangeToIndex(destIndex);
			}
			else if (action["action"] == "previous")
			{
				int destIndex = CurrentIndex - 1;
				ChangeToIndex(destIndex);
			}
			else if (action["action"] == "setState")
			{
                NTrace.LogAppMessage("Player", "setState findindex start ====>>>>");

                int destIndex = 0;
				bool found = false;
				string actionID = action["contentId"];
				// Yields the index of each child whose id equals contentId; the first one is used.
				IEnumerable<int> indexes = from e in (element.Children.Cast<Element>())
										 where e.ElementData["id"] == actionID
										 select element.Children.IndexOf(e);

				if (indexes.Count() > 0)
				{
					destIndex = indexes.First();
					if (destIndex != -1)
					{
						found = true;
					}
				}
				else
				{
					// Scans from both ends toward the middle and stops when the two indices meet.
					for (int i = 0, j = element.Children.Count - 1; i < element.Children.Count && (j >= 0 && i != j); i++, j--)
					{
						Element ch1 = element.Children[i], ch2 = element.Children[j];
						if (ch1.ElementData["id"] == actionID)
						{
							destIndex = i;
							found = true;
							break;
						}
						if (ch2.ElementData["id"] == actionID)
						{
							destIndex = j;
							found = true;
							break;
						}
					}
				}
				NTrace.LogAppMessage("Player", "setState findindex end ====>>>>");

                // An unknown id leaves the current child in place. base.DoAction runs for every
                // action either way.
                if (found)
				{
					ChangeToIndex(destIndex, action["animation"]);
				}
			}
			return base.DoAction(action);
		}

		private void ChangeToIndex(int index, string trans = "")
		{
			NTrace.LogAppMessage("Player", "ChangeToIndex start ====>{0},{1}",index,trans);
			// Adding the count before the modulo lets index -1 wrap to the last child.
			int realIndex = (index + element.Children.Count) % element.Children.Count;
			if (realIndex == CurrentIndex || IsTrinsing)
			{
				return;
			}
			IsTrinsing = true;
			CurrentIndex = realIndex;
			Element destElement = element.Children[CurrentIndex];

            ImageSource source = null;
            System.Windows.Controls.Image ImgMask = null;
            bool masked = false;
            if (activeChild != null)
            {
                // The screenshot covers the panel while the old child is released and the new one
                // starts, so the change is hidden until the transition reveals it.
                source = GetScreenImage();

                ImgMask = new System.Windows.Controls.Image();
                ImgMask.Source = source;

                element.Container.Children.Add(ImgMask);

                ImgMask.SetValue(Canvas.LeftProperty, this.GetValue(Canvas.LeftProperty));
                ImgMask.SetValue(Canvas.TopProperty, this.GetValue(Canvas.TopProperty));
                ImgMask.SetValue(Canvas.ZIndexProperty, ElementZIndex.StateChange);
                masked = true;

                // The old child is released before the new one is prepared and played.
                activeChild.Release();
            }
            destElement.Prepare();
            destElement.Play();

            if (masked)
            {
                // A null transition removes the overlay at once; otherwise StoryboardCompleted
                // removes it and clears IsTrinsing.
                var transition = transitionFactory.CreateTransition(trans);
                if (transition != null)
                {
                    transition.StoryboardCompleted += new Transition.StoryboardCompletedHandle(() =>
                    {
                       
                        IsTrinsing = false;
                        element.Container.Children.Remove(ImgMask);
                        ImgMask = null;
                    });

                    transition.BeginTransition(ImgMask);
                }
                else
                {
                    IsTrinsing = false;
                    element.Container.Children.Remove(ImgMask);
                    ImgMask = null; // 用于垃圾回收
                }
            }
            else
            {
                IsTrinsing = false;
            }
			NTrace.LogAppMessage("Player", "ChangeToIndex no video ====>{0},{1}", index, trans);
			destElement.PlayVideo();
            // activeChild is updated last, after PlayVideo.
            activeChild = destElement;
			NTrace.LogAppMessage("Player", "ChangeToIndex end ====>{0},{1}", index, trans);
		}
		private ImageSource GetScreenImage()
		{
			// Copies the whole primary screen and crops it to the panel's Canvas position and
			// actual size. The crop lines up only when canvas coordinates equal screen pixels.
			System.Drawing.Size ScreenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
			Bitmap bitmap = new Bitmap(ScreenBounds.Width, ScreenBounds.Height);
			Graphics g = Graphics.FromImage(bitmap);
			g.CopyFromScreen(0, 0, 0, 0, ScreenBounds);
			Bitmap cutBitmap = CutImage(bitmap, new Rectangle((int)Canvas.GetLeft(this), (int)Canvas.GetTop(this), (int)ActualWidth, (int)ActualHeight));
			MemoryStream ms = new MemoryStream();
			cutBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			ms.Position = 0;
			ImageSourceConverter Converter = new ImageSourceConverter();
			ImageSource image = (ImageSource)Converter.ConvertFrom(ms);
			g.Dispose();
			cutBitmap.Dispose();
			bitmap.Dispose();
			return image;
		}
		private Bitmap CutImage(System.Drawing.Image img, Rectangle rect)
		{
			Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
			Graphics g = Graphics.FromImage(bitmap);
			// Copies the rect region of img, in pixels, to the origin of a new bitmap of the
			// rect's size.
			g.DrawImage(img, 0, 0, rect, GraphicsUnit.Pixel);
			g.Dispose();
			return bitmap;
		}

		/// <summary>
		/// The child's id is not used. An empty child completes the panel as empty and returns
		/// true; otherwise the result of the panel's own element's OnComplate is returned.
		/// </summary>
		public bool OnComplate(string id, bool isEmpty = false)
		{
			bool ret = false;
			if (isEmpty)
			{
				element.EmptyComplate();
				ret = true;
			}
			else
			{
				ret = element.OnComplate();
			}
			return ret;
		}
	}
}
