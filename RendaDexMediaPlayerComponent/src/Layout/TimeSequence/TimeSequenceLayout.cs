/*
 * Plays children in order over the full element area. Each child must finish its content the
 * number of times given by its times attribute before the next child starts. Prepare registers
 * this layout as every child's completion listener, and each OnComplate call counts one
 * completion. The layout moves on once that count is reached or the child reports no content. When
 * the index wraps back to the first child, the parent element's OnComplate is asked whether it
 * takes over; otherwise the current child is stopped and the next one is prepared and started.
 */
using RendaDex.Media.PlayerComponent.Core;
using System;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows;

namespace RendaDex.Media.PlayerComponent.Layout.TimeSequence
{
    [Description("timeSequence")]
    public class TimeSequenceLayout : RendaDex.Media.PlayerComponent.Core.ILayout, OnComplateListener
    {
        private Element element;
        private Element activeChild;
        private bool layouted;
        private int activeIndex;

        /// <summary>
        /// Completions counted for the active child; reset to 0 each time the layout moves on.
        /// </summary>
        private int ComplateTimes;
        /// <summary>
        /// Completions required before moving on, taken from the active child's times attribute.
        /// </summary>
        private int ComplateCount;

        public void Do(Element element)
        {
            this.element = element;
            foreach (Element child in this.element.Children)
            {
                child.x = this.element.x;
                child.y = this.element.y;
                child.width = this.element.width;
                child.height = this.element.height;
            }
            if (!layouted)
            {
                layouted = true;

                this.activeChild = null;
                return;
            }
            if (activeChild != null)
            {
                var view = activeChild.View;
                if (view != null)
                {
                    view.Visibility = Visibility.Visible;
                }
            }
        }

        public void Prepare()
        {
            // Only listeners are set here; each child is prepared when PlayChild starts it.
            foreach (Element child in element.Children)
            {
                child.SetComplateListener(this);
            }
        }

        public void Play()
        {
            if (element.Children.Count == 0)
            {
                return;
            }
            if (activeChild == null)
            {
                PlayChild();
            }
            else
            {
                activeChild.Play();
                activeChild.PlayVideo();
            }
        }

        private void PlayChild()
        {
            var child = element.Children[activeIndex];
            if (activeChild != null)
            {
                activeChild.Stop();
            }

            // Convert.ToInt32 returns 0 for a null string, so a missing times moves on after the
            // first completion; a non-numeric value throws.
            ComplateCount = Convert.ToInt32(child.ElementData["times"]);

            child.Prepare();
            child.Play();
            child.PlayVideo();
            activeChild = child;
        }

        private void Next()
        {
            activeIndex++;
            activeIndex %= element.Children.Count;
            var arePlayed = false;
            if (activeIndex == 0)
            {
                arePlayed = element.OnComplate();
            }
            // With a single child, PlayChild is skipped, so that child is neither stopped nor
            // prepared again.
            if (!arePlayed && element.Children.Count > 1)
            {
                PlayChild();
            }
        }

        public void Pause()
        {
            if (activeChild != null)
            {
                activeChild.Pause();
            }
        }

        public void Stop()
        {
            if (activeChild != null)
            {
                activeChild.Stop();
            }
        }

        public void Release()
        {
            Stop();
            if (activeChild != null)
            {
                activeChild.Release();
                activeChild = null;
            }
        }


        public bool OnComplate(string id, bool isEmpty = false)
        {
            var switched = false;
            ComplateTimes++;
            // For example, with times 3, the first two completions are only counted and the third
            // resets the count and moves on; an empty report moves on at once. Returns true
            // whenever it moves on, even if Next then starts no new child.
            if (ComplateTimes >= ComplateCount || isEmpty)
            {
                ComplateTimes = 0;
                Next();
                switched = true;
            }
            return switched;
        }
    }
}
