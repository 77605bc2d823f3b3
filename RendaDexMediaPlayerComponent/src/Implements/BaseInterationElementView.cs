/*
 * Turns left-button mouse input on an element view into the gesture strings "down", "fling", "up"
 * and "click", which go to the listener through an adapter built by SetOnActionlistener. Each
 * handler does nothing until a listener is set and CurrentState is PLAYING. A press records its
 * time and position. Moving far enough while the button is held turns the gesture into a fling. A
 * release, or leaving the view with the button held, ends the gesture and clears the flags. Handle
 * lets subclasses run the element's actions bound to an event string.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;

namespace RendaDex.Media.PlayerComponent.Implements
{
    public class BaseInterationElementView : BaseElementView
    {
        IActionAdpater adpater;
        long DownTime;
        Point DownPoint;
        bool IsDown;
        bool IsFling;
        /// <summary>
        /// Two seconds expressed in ticks, which is 20,000,000.
        /// </summary>
        long mTimeSpan = new TimeSpan(hours: 0, minutes: 0, seconds: 2).Ticks;
        public BaseInterationElementView()
        {
            MouseLeftButtonDown += BaseInterationElementView_MouseLeftButtonDown;
            MouseLeftButtonUp += BaseInterationElementView_MouseLeftButtonUp;
            MouseMove += BaseInterationElementView_MouseMove;
            MouseLeave += BaseInterationElementView_MouseLeave;
            MouseEnter += BaseInterationElementView_MouseEnter;
        }

        private void BaseInterationElementView_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void BaseInterationElementView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving with the button still pressed sends "up" and resets the flags as a real
            // release would, so the gesture does not stay open.
            if (CurrentState != PlayState.PLAYING || adpater == null)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                adpater.OnAction("up");
                IsDown = false;
                IsFling = false;
            }
        }

        private void BaseInterationElementView_MouseMove(object sender, MouseEventArgs e)
        {
            if (CurrentState != PlayState.PLAYING || adpater == null)
            {
                return;
            }
            var point = e.GetPosition(this);
            if (IsDown)
            {
                if (IsFling)
                {
                    adpater.OnAction("fling");
                    return;
                }
                // This is a squared distance, so 30 means about 5.5 pixels. A move from (0,0) to
                // (4,4) gives 32 and starts a fling, while (3,4) gives 25 and does not. Once the
                // gesture is a fling, every further move sends "fling" again.
                if ((point.X - DownPoint.X) * (point.X - DownPoint.X) + (point.Y - DownPoint.Y) * (point.Y - DownPoint.Y) >= 30)
                {
                    IsFling = true;
                    adpater.OnAction("fling");
                }
            }
        }

        private void BaseInterationElementView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CurrentState != PlayState.PLAYING || adpater == null)
            {
                return;
            }
            long ticks = DateTime.Now.Ticks;
            // "up" is sent on every release while playing, whether or not a click follows.
            adpater.OnAction("up");
            if (!IsFling && IsDown)
            {
                Point point = e.GetPosition(this);
                // A click needs a press that never became a fling and a release within the same
                // squared distance of 30 from the press point.
                if ((point.X - DownPoint.X) * (point.X - DownPoint.X) + (point.Y - DownPoint.Y) * (point.Y - DownPoint.Y) <= 30)
                {
                    if ((ticks - this.DownTime) >= mTimeSpan)
                    {
                        adpater.OnAction("click");
                    }
                    else
                    {
                        adpater.OnAction("click");
                    }
                }
            }
            IsFling = false;
            IsDown = false;
        }

        private void BaseInterationElementView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CurrentState != PlayState.PLAYING || adpater == null)
            {
                return;
            }
            DownTime = DateTime.Now.Ticks;
            DownPoint = e.GetPosition(this);
            IsDown = true;
            IsFling = false;
            adpater.OnAction("down");
        }

        protected bool Handle(string eventString)
        {
            return Eventshandler.Handle(element, eventString);
        }

        protected void SetOnActionlistener(OnActionlistener lisetener)
        {
             adpater = new ActionAdpater(lisetener); 
        }
    }
}
