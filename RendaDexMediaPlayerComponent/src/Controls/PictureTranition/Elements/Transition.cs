/*
 * Base of every picture transition. A TransitionElement calls the protected BeginTransition with
 * the presenter of the old and of the new content; the transition animates them and calls
 * EndTransition when it is done, which lets the subclass clean up (OnTransitionEnded) and then
 * hands the element back to the TransitionElement. The public BeginTransition(view) overload
 * animates one stand-alone view (StatePanel's screen capture) and reports its end through
 * StoryboardCompleted.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements
{
    public abstract class Transition : DependencyObject
    {
        public delegate void StoryboardCompletedHandle();

        /// <summary>
        /// Raised when the animation started by BeginTransition(FrameworkElement) has finished.
        /// </summary>
        public event StoryboardCompletedHandle StoryboardCompleted;

        /// <summary>
        /// Which side may be null for the transition still to run; otherwise the element swaps at once.
        /// </summary>
        public static readonly DependencyProperty AcceptsNullContentProperty =
            DependencyProperty.Register("AcceptsNullContent", typeof(NullContentSupport), typeof(Transition),
                new FrameworkPropertyMetadata(NullContentSupport.Old));

        /// <summary>
        /// Whether the new content is placed above the old content while the transition runs.
        /// </summary>
        public static readonly DependencyProperty IsNewContentTopmostProperty =
            DependencyProperty.Register("IsNewContentTopmost", typeof(bool), typeof(Transition),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(Transition),
                new FrameworkPropertyMetadata(new Duration(TimeSpan.FromSeconds(1))));

        public NullContentSupport AcceptsNullContent
        {
            get { return (NullContentSupport)GetValue(AcceptsNullContentProperty); }
            set { SetValue(AcceptsNullContentProperty, value); }
        }

        public bool IsNewContentTopmost
        {
            get { return (bool)GetValue(IsNewContentTopmostProperty); }
            set { SetValue(IsNewContentTopmostProperty, value); }
        }

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Starts the transition between the two presenters; without an animation it ends at once.
        /// </summary>
        protected internal virtual void BeginTransition(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            EndTransition(transitionElement, oldContent, newContent);
        }

        /// <summary>
        /// Called by a subclass when its animation is over.
        /// </summary>
        protected void EndTransition(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            OnTransitionEnded(transitionElement, oldContent, newContent);
            transitionElement.OnTransitionCompleted(this, oldContent, newContent);
        }

        protected virtual void OnTransitionEnded(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
        }

        /// <summary>
        /// Animates a single view; without an animation it reports the end at once.
        /// </summary>
        public virtual void BeginTransition(FrameworkElement view)
        {
            EndStoryboard();
        }

        protected void EndStoryboard()
        {
            StoryboardCompleted?.Invoke();
        }
    }
}
