/*
 * Shows its Content and runs its Transition whenever Content changes. Each content gets its own
 * ContentPresenter in an inner grid: the old presenter stays until the transition ends, the new one
 * is put above or below it as the transition asks (IsNewContentTopmost). Without a transition, or
 * when the transition does not accept a null side, the old presenter goes at once. A change that
 * comes while a transition runs drops the old presenter of that transition first.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls
{
    public class TransitionElement : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionElement),
                new FrameworkPropertyMetadata(null, (d, e) => ((TransitionElement)d).SwapContent(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionElement),
                new FrameworkPropertyMetadata(null));

        private readonly Grid host = new Grid { ClipToBounds = true };
        private ContentPresenter current = new ContentPresenter();
        /// <summary>
        /// The old presenter of the transition that is running, or null.
        /// </summary>
        private ContentPresenter leaving;

        public TransitionElement()
        {
            host.Children.Add(current);
            AddVisualChild(host);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return host;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            host.Measure(availableSize);
            return host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            host.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void SwapContent(object oldContent, object newContent)
        {
            if (leaving != null)
            {
                RemovePresenter(leaving);
                leaving = null;
            }
            ContentPresenter oldPresenter = current;
            ContentPresenter newPresenter = new ContentPresenter { Content = newContent };
            current = newPresenter;

            Transition transition = Transition;
            if (transition == null || !AcceptsContent(transition.AcceptsNullContent, oldContent, newContent))
            {
                RemovePresenter(oldPresenter);
                host.Children.Add(newPresenter);
                return;
            }
            if (transition.IsNewContentTopmost)
            {
                host.Children.Add(newPresenter);
            }
            else
            {
                host.Children.Insert(0, newPresenter);
            }
            leaving = oldPresenter;
            transition.BeginTransition(this, oldPresenter, newPresenter);
        }

        private static bool AcceptsContent(NullContentSupport support, object oldContent, object newContent)
        {
            if (oldContent == null && support != NullContentSupport.Old && support != NullContentSupport.Both)
            {
                return false;
            }
            if (newContent == null && support != NullContentSupport.New && support != NullContentSupport.Both)
            {
                return false;
            }
            return true;
        }

        private void RemovePresenter(ContentPresenter presenter)
        {
            host.Children.Remove(presenter);
            presenter.Content = null;
        }

        /// <summary>
        /// Called through Transition.EndTransition; a transition that was cut short by a newer
        /// content change only loses its old presenter, which is already gone.
        /// </summary>
        internal void OnTransitionCompleted(Transition transition, ContentPresenter oldContent, ContentPresenter newContent)
        {
            if (oldContent != leaving)
            {
                return;
            }
            leaving = null;
            RemovePresenter(oldContent);
        }
    }
}
