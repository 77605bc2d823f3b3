/*
 * Places each child at a fixed rectangle, scaled from design coordinates to the element's actual
 * size, and then drives all children together. Do must run first because it stores the element the
 * other methods loop over; Prepare registers this layout as each child's completion listener
 * before preparing that child. OnComplate collects the ids of finished and empty children. It
 * tells the parent only after every child has reported, and it raises an empty completion when all
 * children reported empty.
 */
using RendaDex.Media.PlayerComponent.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RendaDex.Media.PlayerComponent.Layout.Absolute
{
    [Description("absolute")]
    public class AbsoluteLayout : RendaDex.Media.PlayerComponent.Core.ILayout, OnComplateListener
    {
        private Element element;
        /// <summary>
        /// Ids of children that finished this round; cleared after each round so counting starts
        /// again.
        /// </summary>
        private List<string> ComplateElemeteIDs = new List<string>();
        /// <summary>
        /// Ids of children that reported no content; never cleared here, so an empty child keeps
        /// counting toward later rounds.
        /// </summary>
        private List<string> EmptyElemeteIDs = new List<string>();

        public void Do(Element element)
        {
            this.element = element;
            // The element is stored before this check, so the other methods still find it when
            // there are no children.
            if (this.element.Children == null
                || this.element.Children.Count == 0)
            {
                return;
            }
            // Scale is actual size over design size. For example, design width 1920 and actual
            // width 960 give 0.5, so a child with left 100 and width 400 gets left 50 and width
            // 200, shifted by the parent's x.
            double scaleX = this.element.width / Convert.ToDouble(this.element.ElementData["width"]);
            double scaleY = this.element.height / Convert.ToDouble(this.element.ElementData["height"]);
            foreach (Element child in this.element.Children)
            {
                int top = 0;
                int left = 0;
                int width = 0;
                int height = 0;

                // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
                top = (int)Math.Round((scaleY * Convert.ToDouble(child.ElementData["top"])));
                left = (int)Math.Round((scaleX * Convert.ToDouble(child.ElementData["left"])));
                width = (int)Math.Round((scaleX * Convert.ToDouble(child.ElementData["width"])));
                height = (int)Math.Round((scaleY * Convert.ToDouble(child.ElementData["height"])));
                child.x = left + this.element.x;
                child.y = top + this.element.y;
                child.width = width;
                child.height = height;
            }
        }

        public void Prepare()
        {
            foreach (Element child in element.Children)
            {
                child.SetComplateListener(this);
                child.Prepare();
            }
        }

        public void Play()
        {
            foreach (Element child in element.Children)
            {
                child.Play();
            }
            // A second pass starts video only after every child's Play has run.
            foreach (Element child in element.Children)
            {
                child.PlayVideo();
            }
        }

        public void Pause()
        {
            foreach (Element child in element.Children)
            {
                child.Pause();
            }
        }

        public void Stop()
        {
            foreach (Element child in element.Children)
            {
                child.Stop();
            }
        }

        public void Release()
        {
            foreach (Element child in element.Children)
            {
                child.Release();
            }
        }

        /// <summary>
        /// 实现OneComplete接口
        /// 当element播放完当前素材后会回调此方法
        /// true说明有素材发生了切换将会刷新element
        /// flase说明无素材被切换
        /// </summary>
        /// <param name="id"></param>
        /// <returns>有素材被切换为true,没有为false</returns>
        public bool OnComplate(string id, bool isEmpty = false)
        {
            var arePlayed = false;
            if (isEmpty)
            {
                // Repeat reports from the same child are ignored, so each child counts once per
                // list.
                if (!EmptyElemeteIDs.Contains(id))
                {
                    EmptyElemeteIDs.Add(id);
                }
            }
            else
            {
                if (!ComplateElemeteIDs.Contains(id))
                {
                    ComplateElemeteIDs.Add(id);
                }
            }
            // When every child is empty, that case is handled first and an empty completion is
            // reported upward.
            if (EmptyElemeteIDs.Count == element.Children.Count)
            {
                element.EmptyComplate();
                arePlayed = true;
            }
            else if (ComplateElemeteIDs.Count + EmptyElemeteIDs.Count == element.Children.Count)
            {
                // The parent's answer is returned as whether content was switched.
                arePlayed = element.OnComplate();
                ComplateElemeteIDs.Clear();
            }
            return arePlayed;
        }
    }
}
