/*
 * Cross-fades by animating the old content's opacity to zero while the new content sits
 * underneath, then ends the transition and removes the animation.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Transitions
{
    /// <summary>
    /// Fade transition.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class FadeTransition : Transition
    {
        public FadeTransition()
        {
            // A one-second default that each BeginTransition overload uses as the fade length.
            this.Duration = new Duration(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Per-type metadata: null content is handled as new content, and the new content is kept
        /// below the old, so fading out the top layer uncovers it.
        /// </summary>
        static FadeTransition()
        {
            AcceptsNullContentProperty.OverrideMetadata(typeof(FadeTransition),
                new FrameworkPropertyMetadata(NullContentSupport.New));
            IsNewContentTopmostProperty.OverrideMetadata(typeof(FadeTransition),
                    new FrameworkPropertyMetadata(false));
        }
        protected internal override void BeginTransition(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            // With only a target value, the animation starts from the current opacity, so content
            // that is already partly faded fades for the whole second from where it is.
            DoubleAnimation fadeOutAnimation = new DoubleAnimation(0, this.Duration);
            // EndTransition runs only when the fade completes, which eventually leads to
            // OnTransitionEnded.
            fadeOutAnimation.Completed += delegate { this.EndTransition(transitionElement, oldContent, newContent); };
            oldContent.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
        }

        /// <summary>
        /// A second overload that fades a whole view to zero and finishes through EndStoryboard
        /// instead of EndTransition.
        /// </summary>
        public override void BeginTransition(FrameworkElement view)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation(0, this.Duration);
            fadeOutAnimation.Completed += delegate { this.EndStoryboard(); };
            view.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
        }

        protected override void OnTransitionEnded(TransitionElement transitionElement, ContentPresenter oldContent,
            ContentPresenter newContent)
        {
            // A finished DoubleAnimation holds its final value of 0 by default. Passing null
            // removes it, so the presenter's opacity returns to its base value.
            oldContent.BeginAnimation(UIElement.OpacityProperty, null);
        }
    }
}
