/*
 * A transition made of resources: a style put on the old and/or the new content and a storyboard
 * run on each. The storyboards target their presenter (no TargetName), so one resource serves
 * every use. The transition ends when the last storyboard has completed; then the styles,
 * animations and the animated masks and transforms are taken off again.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Transitions
{
    public class StoryboardTransition : Transition
    {
        public Style OldContentStyle { get; set; }

        public Storyboard OldContentStoryboard { get; set; }

        public Style NewContentStyle { get; set; }

        public Storyboard NewContentStoryboard { get; set; }

        /// <summary>
        /// The storyboards started by this transition, with their targets, for the clean-up.
        /// </summary>
        private readonly List<KeyValuePair<Storyboard, FrameworkElement>> started = new List<KeyValuePair<Storyboard, FrameworkElement>>();

        protected internal override void BeginTransition(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            ApplyStyle(oldContent, OldContentStyle);
            ApplyStyle(newContent, NewContentStyle);
            Run(new[]
            {
                new KeyValuePair<Storyboard, FrameworkElement>(OldContentStoryboard, oldContent),
                new KeyValuePair<Storyboard, FrameworkElement>(NewContentStoryboard, newContent)
            }, () => EndTransition(transitionElement, oldContent, newContent));
        }

        public override void BeginTransition(FrameworkElement view)
        {
            ApplyStyle(view, NewContentStyle);
            Run(new[] { new KeyValuePair<Storyboard, FrameworkElement>(NewContentStoryboard, view) }, EndStoryboard);
        }

        protected override void OnTransitionEnded(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            foreach (var pair in started)
            {
                pair.Key.Remove(pair.Value);
            }
            started.Clear();
            Reset(oldContent, OldContentStyle);
            Reset(newContent, NewContentStyle);
        }

        /// <summary>
        /// Puts the style on and gives the element its own unfrozen copies of the mask and the
        /// transform the style sets, so that the storyboard can animate them.
        /// </summary>
        private static void ApplyStyle(FrameworkElement element, Style style)
        {
            if (style == null)
            {
                return;
            }
            element.Style = style;
            if (element.OpacityMask != null && element.OpacityMask.IsFrozen)
            {
                element.OpacityMask = element.OpacityMask.Clone();
            }
            if (element.RenderTransform != null && element.RenderTransform.IsFrozen)
            {
                element.RenderTransform = element.RenderTransform.Clone();
            }
        }

        private static void Reset(FrameworkElement element, Style style)
        {
            if (style == null)
            {
                return;
            }
            element.ClearValue(FrameworkElement.StyleProperty);
            element.ClearValue(UIElement.OpacityMaskProperty);
            element.ClearValue(UIElement.RenderTransformProperty);
        }

        /// <summary>
        /// Starts every storyboard that is set and calls done once after the last one completed,
        /// or at once when none is set.
        /// </summary>
        private void Run(KeyValuePair<Storyboard, FrameworkElement>[] boards, Action done)
        {
            int pending = 0;
            foreach (var pair in boards)
            {
                if (pair.Key != null)
                {
                    pending++;
                }
            }
            if (pending == 0)
            {
                done();
                return;
            }
            foreach (var pair in boards)
            {
                if (pair.Key == null)
                {
                    continue;
                }
                Storyboard storyboard = pair.Key.Clone();
                storyboard.Completed += delegate
                {
                    if (--pending == 0)
                    {
                        done();
                    }
                };
                started.Add(new KeyValuePair<Storyboard, FrameworkElement>(storyboard, pair.Value));
                storyboard.Begin(pair.Value, true);
            }
        }
    }
}
