/*
 * Shows a horizontally scrolling strip of images that the user drags by touch or mouse and taps to
 * pick one. LoadImage lays the image list out repeatedly in one grid row and adds a translucent
 * rectangle that marks the picture at the panel centre. At the ends of the strip,
 * scroll_ScrollChanged jumps back or forward by half the strip width so dragging seems endless. A
 * tap that moves less than 5 pixels maps the tapped column to a list index, raises IndexChanged
 * and recentres the strip on that picture. IsPause blocks both dragging and picking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using RendaDex.Media.PlayerComponent.Util;
using System.Windows.Input;


namespace RendaDex.Media.PlayerComponent.Controls
{
    public partial class GalleryControl : UserControl
    {
        public bool IsPause
        {
            get;
            set;
        }

        public List<string> ImageSrcs
        {
            get;
            set;
        }

        public Size ImageSize
        {
            get;
            set;
        }

        private int ImageCount;
        private double ScrollWidth;
        public double PanelWidth { get; set; }

        private static object lockMove = new object();

        public GalleryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ImageSrcs, ImageSize and PanelWidth must be set first, and this should run once because
        /// each call adds more columns. The list is copied twice as many times as whole images fit
        /// in the panel: PanelWidth 1000 and width 300 give floor(3.33) = 3, times 2 = 6 copies, so
        /// 4 sources make 24 columns and ScrollWidth 7200. A panel narrower than one image gives no
        /// copies. The even copy count makes half of ScrollWidth a whole number of copies, which
        /// the wrap-around depends on.
        /// </summary>
        public void LoadImage()
        {
            int copies = (int)Math.Floor(PanelWidth / ImageSize.Width)*2;
            for (int i = 0; i < copies; i++)
            {
                for (int j = 0; j < ImageSrcs.Count; j++)
                {
                    GalleryPanel.ColumnDefinitions.Add(new ColumnDefinition());
                    Image img = new Image();
                    img.Source = BitmapPool.GetBitmapNew(ImageSrcs[j]);
                    img.Width = ImageSize.Width;
                    img.Height = ImageSize.Height;
                    img.Stretch = Stretch.Fill;
                    GalleryPanel.Children.Add(img);
                    Grid.SetColumn(img, i * ImageSrcs.Count + j);
                }
            }
            ImageCount = copies * ImageSrcs.Count;
            ScrollWidth = ImageSize.Width * ImageCount;
            RectMask = new Rectangle();
            RectMask.Width = ImageSize.Width;
            RectMask.Height = ImageSize.Height;
            RectMask.Fill = new SolidColorBrush(Colors.White);
            RectMask.Opacity = 0.4;
            RectMask.StrokeThickness = 2;
            RectMask.Stroke = new SolidColorBrush(Colors.Blue);
            GalleryPanel.Children.Add(RectMask);
            MoveToTop();
        }

        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }

        public static readonly DependencyProperty ScrollOffsetProperty =
           DependencyProperty.Register("ScrollOffset", typeof(double), typeof(GalleryControl)
           , new FrameworkPropertyMetadata((double)0, OnScrollOffsetChanged));

        private static void OnScrollOffsetChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
        }

        Storyboard sb;
        Rectangle RectMask;
        private void ChangeScrollOffset(double offset, bool isAnimation)
        {
            double oldOffset = this.GalleryScroll.HorizontalOffset;
            // Column under the panel centre after scrolling to offset, where the highlight
            // rectangle is moved. Example: offset 3250, PanelWidth 1000 and width 300 give
            // floor(3750 / 300) = 12.
            int imageIndex = (int)Math.Floor((offset + this.PanelWidth / 2) / this.ImageSize.Width);
            if (isAnimation)
            {
                // With animation, ScrollOffset is animated by one image width over 2 seconds after
                // a 2-second delay. The direct jump to offset below happens in either case.
                this.GalleryScroll.ScrollToHorizontalOffset(oldOffset);
                sb = new Storyboard();
                DoubleAnimation aniScroll = new DoubleAnimation();
                aniScroll.BeginTime = TimeSpan.FromSeconds(2);
                aniScroll.Duration = TimeSpan.FromSeconds(2);
                aniScroll.From = oldOffset;
                aniScroll.To = oldOffset + this.ImageSize.Width;
                Storyboard.SetTarget(aniScroll, this);
                Storyboard.SetTargetProperty(aniScroll, new PropertyPath(ScrollOffsetProperty));
                sb.Children.Add(aniScroll);
                sb.Begin(this, true);
            }
            this.GalleryScroll.ScrollToHorizontalOffset(offset);
            Grid.SetColumn(this.RectMask, imageIndex);
        }

        public void SetImageIndex(int index)
        {
            // Centres the given index within the middle copy. ScrollWidth 7200, PanelWidth 1000,
            // width 300 and index 2 give 3600 - 500 + 600 - 150 = 3550. The second call then
            // scrolls to 3850 and marks column floor(4350 / 300) = 14, which is 14 % 4 = 2 of a
            // 4-image list.
            double offset = ScrollWidth / 2 - PanelWidth / 2 + index*ImageSize.Width - (ImageSize.Width/2);
            ChangeScrollOffset(offset, false);
            ChangeScrollOffset(offset+ImageSize.Width, true);
        }

        public void MoveToTop()
        {
            // Uses the same centring for the first image: 3600 - 500 + 150 = 3250, which marks
            // column 12, the start of a copy.
            double offset = ScrollWidth / 2 - PanelWidth / 2 + (ImageSize.Width / 2);
            ChangeScrollOffset(offset, false);
        }

        bool isTouch = false;

        double oldX = 0;

        Point down;
 
        private void ScrollViewer_TouchDown(object sender, TouchEventArgs e)
        {
            // Records the start point for tap detection and the last x position used for drag
            // deltas.
            isTouch = true;
            down = e.GetTouchPoint(this.MainPanel).Position;
            oldX = e.GetTouchPoint(MainPanel).Position.X;
        }

        public delegate void IndexChangedHandle(int index);

        public event IndexChangedHandle IndexChanged;

        private void ScrollViewer_TouchUp(object sender, TouchEventArgs e)
        {
            if (isTouch && !IsPause)
            {
                isTouch = false;
                Point pChild = e.GetTouchPoint(GalleryPanel).Position;
                Point p = e.GetTouchPoint(this.MainPanel).Position;
                // Counts as a tap only when the finger ends within 5 horizontal pixels of where it
                // went down; longer moves were drags. pChild is in GalleryPanel coordinates, so it
                // already includes the scroll offset, and the modulo maps any copy back to a list
                // index. SetImageIndex runs only when a handler is attached.
                if (Math.Abs(down.X - p.X) < 5)
                {
                    int index = (int)(Math.Floor(pChild.X / ImageSize.Width) % ImageSrcs.Count);
                    if (IndexChanged != null)
                    {
                        IndexChanged(index);
                        SetImageIndex(index);
                    }
                }
            }
        }

        private void ScrollViewer_TouchMove(object sender, TouchEventArgs e)
        {
            lock (lockMove)
            {
                Point p = e.GetTouchPoint(MainPanel).Position;
                if (isTouch && !IsPause)
                {
                    // Scrolls opposite to the finger: moving 10 pixels right lowers the offset by
                    // 10 and reveals images to the left, and oldX then becomes the new base.
                    double newOffset = GalleryScroll.HorizontalOffset - p.X + oldX;
                    oldX = p.X;
                    GalleryScroll.ScrollToHorizontalOffset(newOffset);
                }
            }
        }

        private void ScrollViewer_TouchLeave(object sender, TouchEventArgs e)
        {
            isTouch = false;
        }

        private void scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double offset = e.HorizontalOffset;
            // Near the right end, once the offset is past half and within one panel width of the
            // end, it moves back by half; at zero it moves forward by half. With ScrollWidth 7200
            // and PanelWidth 1000, offset 6300 becomes 2700. The shift is a whole number of
            // copies, so the visible images stay the same.
            if (offset > ScrollWidth / 2 && offset >= ScrollWidth - this.PanelWidth)
            {
                this.GalleryScroll.ScrollToHorizontalOffset(offset - ScrollWidth / 2);
            }
            if (offset <= 0)
            {
                this.GalleryScroll.ScrollToHorizontalOffset(offset + ScrollWidth / 2);
            }
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mouse handlers on the transparent overlay mirror the touch ones, so the strip
            // can also be dragged and tapped with a mouse.
            isTouch = true;
            down = e.GetPosition(this.MainPanel);
            oldX = down.X;
        }

        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isTouch && !IsPause)
            {
                Point pChild = e.GetPosition(GalleryPanel);
                Point p = e.GetPosition(this.MainPanel);
                if (Math.Abs(down.X - p.X) < 5)
                {
                    int index = (int)(Math.Floor(pChild.X / ImageSize.Width) % ImageSrcs.Count);
                    if (IndexChanged != null)
                    {
                        IndexChanged(index);
                        SetImageIndex(index);
                    }
                }
            }
            // Unlike the touch release, the mouse release clears isTouch even while paused.
            isTouch = false;
        }

        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            isTouch = false;
        }

        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            lock (lockMove)
            {
                Point p = e.GetPosition(MainPanel);
                if (isTouch && !IsPause)
                {
                    double newOffset = GalleryScroll.HorizontalOffset - p.X + oldX;
                    oldX = p.X;
                    GalleryScroll.ScrollToHorizontalOffset(newOffset);
                }
            }
        }
    }
}
