/*
 * Shows pictures inside a transition element and turns mouse and touch input into picture changes
 * and zoom. A press records a start point, and on release OnAction reads a horizontal swipe as a
 * step to the next or previous picture, raising PictureIndexChanged. Touch swipes are ignored
 * while zoomed. Two-finger manipulation scales the element's MatrixTransform and one-finger
 * manipulation pans it, with the result clamped. IsScale records whether zoom is active, and a
 * double click or two quick taps while zoomed call ResetMatrix. TouchStarting and TouchCompleted
 * mark the start and end of an interaction, and BeginTransition swaps in a new image.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils;
using RendaDex.Media.PlayerComponent.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransitionFactory = RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils.TransitionFactory;

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// PictureControl.xaml 的交互逻辑
    /// </summary>
    public partial class PictureControl : UserControl
    {
        /// <summary>
        /// Double-tap tracking, used only while zoomed; DateTime.MinValue means no tap is recorded.
        /// </summary>
        private DateTime TouchDownTime = DateTime.MinValue;
        private DateTime TouchUpTime = DateTime.MinValue;
        /// <summary>
        /// Time of the last applied manipulation delta, used to drop deltas that arrive less than
        /// 10 ms apart.
        /// </summary>
        private DateTime ManipulaTime = DateTime.MinValue;
        public delegate void PictureIndexChangedHandle(int span);
        public event PictureIndexChangedHandle PictureIndexChanged;
        private TransitionFactory transitionFactory;
        private TransitionElement mTransition;
        /// <summary>
        /// Set when a press begins and cleared when the pointer leaves, so a release outside a
        /// valid press never counts as a swipe.
        /// </summary>
        private bool IsValid = false;
        private bool IsScale = false;
        private Point DownPoint;
        private Point UpPoint;


        public event TouchStartingEventHandler TouchStarting;
        
        public event TouchCompletedEventHandler TouchCompleted;

        /// <summary>
        /// The MatrixTransform assigned here is what ResetMatrix and the manipulation handlers cast
        /// RenderTransform to, and enabling manipulation makes the grid's Manipulation events fire
        /// for this element.
        /// </summary>
        public PictureControl()
        {
            InitializeComponent();
            transitionFactory = new TransitionFactory();
            mTransition = new TransitionElement();
            MainPanel.Children.Add(mTransition);
            mTransition.RenderTransform = new MatrixTransform();
            mTransition.IsManipulationEnabled = true;
        }


        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TouchDown += PictureElementPlayer_TouchDown;
            this.TouchUp += PictureElementPlayer_TouchUp;
            this.TouchLeave += PicturePlayer_TouchLeave;
            this.MouseLeftButtonDown += PictureElementPlayer_MouseLeftButtonDown;
            this.MouseLeftButtonUp += PictureElementPlayer_MouseLeftButtonUp;
            this.MouseLeave += PicturePlayer_MouseLeave;
            this.MouseDoubleClick += PictureControl_MouseDoubleClick;
        }

        private void PictureControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless zoomed, so a double click on an unzoomed picture has no effect.
            if (IsScale)
            {
                ResetMatrix();
            }
        }

        private void PicturePlayer_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving cancels the pending swipe and still reports the interaction as finished.
            IsValid = false;
            if (TouchCompleted != null)
            {
                TouchCompleted();
            }

        }

        private void PictureElementPlayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DownPoint = e.GetPosition(this);
            IsValid = true;
            if (TouchStarting != null)
            {
                TouchStarting();
            }
        }

        /// <summary>
        /// The mouse path checks only IsValid, not IsScale, so a mouse swipe changes the picture
        /// even while zoomed.
        /// </summary>
        private void PictureElementPlayer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpPoint = e.GetPosition(this);
            if (IsValid)
            {
                OnAction(DownPoint, UpPoint);
            }

            if (TouchCompleted != null)
            {
                TouchCompleted();
            }
        }

        private void PicturePlayer_TouchLeave(object sender, TouchEventArgs e)
        {
            IsValid = false;
        }

        /// <summary>
        /// The first tap is recorded only when both times are clear, and the second only after the
        /// first tap has been released (TouchUpTime &gt; TouchDownTime). Any other state, or not
        /// being zoomed, clears both times.
        /// </summary>
        private void PictureElementPlayer_TouchDown(object sender, TouchEventArgs e)
        {
            DateTime downTime = DateTime.Now;

            bool recorded = false;
            if (IsScale)
            {
                //双击
                if (TouchDownTime == DateTime.MinValue && TouchUpTime == DateTime.MinValue)
                {
                    TouchDownTime = downTime;
                    recorded = true;
                }
                else if (TouchDownTime != DateTime.MinValue && TouchUpTime != DateTime.MinValue && TouchUpTime > TouchDownTime)
                {
                    // TouchUpTime is kept from the first tap, so the next TouchUp measures the gap
                    // from the first release to the second.
                    TouchDownTime = downTime;
                    recorded = true;
                }
            }
            if (recorded == false)
            {
                TouchDownTime = DateTime.MinValue;
                TouchUpTime = DateTime.MinValue;
            }
            DownPoint = e.GetTouchPoint(this).Position;
         
            IsValid = true;
        }

        private void PictureElementPlayer_TouchUp(object sender, TouchEventArgs e)
        {
            UpPoint = e.GetTouchPoint(this).Position;
            if (IsValid)
            {
                IsValid = false;
                // Swipes become picture changes only when not zoomed; while zoomed, one finger
                // pans instead.
                if (!IsScale)
                {
                    OnAction(DownPoint, UpPoint);
                }
            }
            //双击
            if (Math.Abs(UpPoint.X - DownPoint.X) > 10 || Math.Abs(UpPoint.Y - DownPoint.Y) > 10)
            {
                return;
            }
            if (IsScale && TouchDownTime != DateTime.MinValue)
            {
                DateTime upTime = DateTime.Now;
                if (TouchUpTime == DateTime.MinValue)
                {
                    TouchUpTime = upTime;
                }
                else
                {
                    // Example: first release at 0.0 s and second at 0.6 s resets the zoom; at 1.2
                    // s it does not. Both times are cleared either way.
                    if (upTime - TouchUpTime < TimeSpan.FromSeconds(1))
                    {
                        ResetMatrix();
                    }
                    TouchUpTime = DateTime.MinValue;
                    TouchDownTime = DateTime.MinValue;
                }
            }
        }

        private void Grid_ManipulationStarting(object sender, System.Windows.Input.ManipulationStartingEventArgs e)
        {
            // Manipulation values are reported relative to mTransition, the element whose matrix
            // is changed.
            e.ManipulationContainer = mTransition;
            e.Mode = ManipulationModes.All;

            if (TouchStarting != null)
            {
                TouchStarting();
            }
        }

        private void Grid_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // Deltas arriving within 10 ms of the last applied one are skipped entirely.
            if (DateTime.Now - ManipulaTime < TimeSpan.FromMilliseconds(10))
            {
                return;
            }
            // Assumes the source carries a MatrixTransform, which holds for mTransition as set in
            // the constructor.
            FrameworkElement element = (FrameworkElement)e.Source;
            int manipulatorCount = e.Manipulators.Count();
            Matrix m = ((MatrixTransform)element.RenderTransform).Matrix;
            ManipulationDelta deltaManipulation = e.DeltaManipulation;
            // With more than one finger, the scale is applied about the element's centre mapped
            // through the current matrix, so zoom stays centred on what is shown.
            if (manipulatorCount > 1)
            {
                IsScale = true;
                //缩放处理
                //缩放中心点
                Point scalingCenter = new Point(element.ActualWidth / 2, element.ActualHeight / 2);
                //获取缩放中心点的世界坐标
                scalingCenter = m.Transform(scalingCenter);
                //实现缩放
                m.ScaleAt(deltaManipulation.Scale.X, deltaManipulation.Scale.Y, scalingCenter.X, scalingCenter.Y);
            }
            else if (manipulatorCount == 1 && IsScale)
            {
                //平移处理
                m.Translate(deltaManipulation.Translation.X, deltaManipulation.Translation.Y);
            }
            // If either axis drops below scale 1, both are put back to 1, so the picture cannot
            // shrink below its own size.
            if(m.M11 < 1 || m.M22 < 1)
            {
                m.M11 = 1;
                m.M22 = 1;
            }
            if (m.OffsetX > 0)
            {
                m.OffsetX = 0;
            }
            if (m.OffsetY > 0)
            {
                m.OffsetY = 0;
            }
            // Example: width 800 at scale 2 gives a drawn width of 1600, so OffsetX is held
            // between -800 and 0. The Y bound uses M11 the same way.
            if (m.OffsetX < element.ActualWidth * (1 - m.M11))
            {
                m.OffsetX = element.ActualWidth * (1 - m.M11);
            }
            if (m.OffsetY < element.ActualHeight * (1 - m.M11))
            {
                m.OffsetY = element.ActualHeight * (1 - m.M11);
            }
            ((MatrixTransform)element.RenderTransform).Matrix = m;

            // Updated only after a delta is applied, so skipped deltas do not extend the throttle
            // window.
            ManipulaTime = DateTime.Now;
        }
        private void Grid_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            if (IsScale)
            {
                //缩放处理
                FrameworkElement element = (FrameworkElement)e.Source;
                Matrix matrix = ((MatrixTransform)element.RenderTransform).Matrix;
                // IsScale is cleared only when the gesture ends at exactly scale 1, which
                // re-enables touch swipes.
                if (matrix.M11 == 1 && matrix.M22 == 1)
                {
                    IsScale = false;
                }
            }

            if (TouchCompleted != null)
            {
                TouchCompleted();
            }
        }
        private void OnAction(Point downPoint, Point upPoint)
        {
            // Both points are mapped into mTransition's space. The press must start inside its
            // width, the release must end inside its height, and the horizontal travel must exceed
            // 5 px.
            Point downInTransition = MainPanel.TranslatePoint(downPoint, mTransition);
            Point upInTransition = MainPanel.TranslatePoint(upPoint, mTransition);
            if (PictureIndexChanged != null && downInTransition.X >= 0 && downInTransition.X <= mTransition.ActualWidth && upInTransition.Y >= 0 && upInTransition.Y <= mTransition.ActualHeight && Math.Abs(downInTransition.X - upInTransition.X) > 5)
            {
                // Example: down at X 300 and up at X 100 is a leftward swipe and raises +1; the
                // reverse raises -1.
                if (downInTransition.X > upInTransition.X)
                {
                    PictureIndexChanged(1);
                }
                else
                {
                    PictureIndexChanged(-1);
                }
            }
        }

        /// <summary>
        /// Restores scale 1 and zero offsets and clears IsScale, which also ends double-tap
        /// tracking for later touches.
        /// </summary>
        public void ResetMatrix()
        {
            Matrix m = ((MatrixTransform)mTransition.RenderTransform).Matrix;
            m.M11 = 1;
            m.M22 = 1;
            m.OffsetX = 0;
            m.OffsetY = 0;
            ((MatrixTransform)mTransition.RenderTransform).Matrix = m;
            IsScale = false;
        }
        public void BeginTransition(string imgSrc, string type)
        {
            // No catch is present, so a failure while loading or building the transition
            // propagates, but system_clear.FlushMemory still runs.
            try
            {
                System.Windows.Controls.Image bufferImage = new System.Windows.Controls.Image();
                bufferImage.Stretch = System.Windows.Media.Stretch.Fill;
                bufferImage.Source = BitmapPool.GetBitmapNew(imgSrc);
                // The transition is assigned before the new content.
                mTransition.Transition = transitionFactory.CreateTransition(type);
                mTransition.Content = bufferImage;
            }
            finally
            {
                system_clear.FlushMemory();
            }
        }

        public void BeginTransition(string imgSrc, string type, bool canLoadAll)
        {
            try
            {
                System.Windows.Controls.Image bufferImage = new System.Windows.Controls.Image();
                bufferImage.Stretch = System.Windows.Media.Stretch.Fill;
                // Loads the bitmap when canLoadAll is false, or when it is true and imgSrc is
                // non-empty. With canLoadAll true and an empty source, the transition still runs
                // with an image that has no source.
                if(canLoadAll &&!string.IsNullOrEmpty(imgSrc) || !canLoadAll)
                {
                    bufferImage.Source = BitmapPool.GetBitmapNew(imgSrc);
                }
                mTransition.Transition = transitionFactory.CreateTransition(type);
                mTransition.Content = bufferImage;
            }
            finally
            {
                system_clear.FlushMemory();
            }
        }
    }
}
