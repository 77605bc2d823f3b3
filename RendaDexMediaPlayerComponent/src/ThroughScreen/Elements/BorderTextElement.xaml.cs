/*
 * Places text on a canvas inside a user control, optionally framed by a coloured rounded Border,
 * and lays it out. Text that fits is centred vertically and sized by alignment, and fades in for
 * the Call format; wider text scrolls right to left when IsScroll is set. The TextBlock overload
 * of SetText registers a non-circle block under the name "txt", stores the given sizes and runs
 * SetSizeAndScrollAnimation. That method and the Loaded handler find the block only through that
 * name. All animations share one storyboard field, which each new animation stops and removes
 * first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using RendaDex.Media.Model.Other;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.ThroughScreen.Elements
{
    public partial class BorderTextElement : UserControl
    {
        private const int DEFAULT_FONT_SIZE = 14;
        public enum ETextAlign
        {
            Center,
            Left,
            Right
        }
        /// <summary>
        /// Only Center and Right change the block width during layout; Left leaves the width
        /// automatic.
        /// </summary>
        public ETextAlign TextAlign { get; set; }
        public bool IsScroll { get; set; }
        public Size BorderSize { get; set; }

        private double fontSize = -1;
        private Storyboard storyboard;
        private static Object _ThreadObj = new Object();

        public BorderTextElement()
        {
            InitializeComponent();
            // Scrolling is on by default; with IsScroll false, overlong text stays still at its
            // current position.
            IsScroll = true;
            this.TextAlign = ETextAlign.Center;
        }
        private int lineCount = 1;
        public int LineCount
        {
            get { return this.lineCount; }
            set { this.lineCount = value; }
        }

        /// <summary>
        /// Builds a new TextBlock but neither names it "txt" nor runs layout, so
        /// SetSizeAndScrollAnimation does not find this block. A bad colour string or borderWidth
        /// throws to the caller.
        /// </summary>
        public void SetText(string text, bool isCircle, string circleColor, string borderWidth, string borderRadius)
        {
            this.canvas.Children.Clear();
            TextBlock element = new TextBlock();
            element.Text = text;
            element.HorizontalAlignment = HorizontalAlignment.Center;
            element.VerticalAlignment = VerticalAlignment.Center;
            if (isCircle)
            {
                Border border = new Border();
                Color color;
                if (!string.IsNullOrEmpty(circleColor))
                {
                    // circleColor is any string ColorConverter accepts, such as a colour name or
                    // hex value; an empty string falls back to red.
                    color = (Color)ColorConverter.ConvertFromString(circleColor);
                }
                else
                {
                    color = Colors.Red;
                }

                border.BorderBrush = new SolidColorBrush(color);
                if (!string.IsNullOrEmpty(borderWidth))
                {
                    border.BorderThickness = new Thickness(double.Parse(borderWidth));
                }
                double cornerRadius;
                // Unlike borderWidth, an unparsable radius is ignored here rather than thrown.
                if (double.TryParse(borderRadius, out cornerRadius))
                {
                    border.CornerRadius = new CornerRadius(cornerRadius);
                }
                border.Child = element;
                this.canvas.Children.Add(border);
            }
            else
            {
                this.canvas.Children.Add(element);
            }
        }

        /// <summary>
        /// The last sizes passed in, kept so the Loaded handler can repeat layout once the control
        /// has real dimensions.
        /// </summary>
        private double lastTextWidth;
        private double lastTextHeight;
        public void SetText(TextBlock tb, double textWidth, double textHeight, string isCircle, string circleColor, string borderWidth, string borderRadius, QueueMode.Format_Type type)
        {
            try
            {
                lastTextWidth = textWidth;
                lastTextHeight = textHeight;
                if (tb != null)
                {
                    // Drops the old name registration first, because registering "txt" again while
                    // it is taken would throw.
                    if (this.canvas.FindName("txt") != null)
                    {
                        this.canvas.UnregisterName("txt");
                    }
                    this.canvas.Children.Clear();
                    // Only the exact lowercase string "true" selects the circle layout.
                    if (isCircle == "true")
                    {
                        Border border = new Border();
                        Color color = new Color();
                        if (!string.IsNullOrEmpty(circleColor))
                        {
                            color = (Color)ColorConverter.ConvertFromString(circleColor);
                        }
                        else
                        {
                            color = Colors.Red;
                        }

                        border.BorderBrush = new SolidColorBrush(color);
                        if (!string.IsNullOrEmpty(borderWidth))
                        {
                            border.BorderThickness = new Thickness(double.Parse(borderWidth));
                        }
                        else
                        {
                            border.BorderThickness = new Thickness(1);
                        }
                        // With no radius, the circle Border is not added at all and only the block
                        // is shown.
                        if (!string.IsNullOrEmpty(borderRadius))
                        {
                            var cornerRadius = double.Parse(borderRadius);
                            border.CornerRadius = new CornerRadius(cornerRadius, cornerRadius, cornerRadius, cornerRadius);
                            // The radius doubles as the Border's width and height, and the block
                            // is centred in that square: radius 40 with 20x16 text puts it at left
                            // 10, top 12.
                            border.Width = cornerRadius;
                            border.Height = cornerRadius;
                            Canvas.SetTop(tb, (cornerRadius - textHeight) / 2);
                            Canvas.SetLeft(tb, (cornerRadius - textWidth) / 2);
                            tb.TextAlignment = TextAlignment.Center;
                            tb.VerticalAlignment = VerticalAlignment.Center;
                            this.canvas.Children.Add(border);
                        }
                    }
                    else
                    {
                        // Only non-circle blocks get the name, so circle text is never centred,
                        // scrolled or faded by SetSizeAndScrollAnimation.
                        this.canvas.RegisterName("txt", tb);
                    }
                    this.canvas.Children.Add(tb);
                }
                // Runs even when tb is null, laying out whatever block is still registered using
                // the new sizes.
                this.SetSizeAndScrollAnimation(lastTextWidth, lastTextHeight, type);
            }
            catch (System.Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the Free format, so layout at load time never starts the Call fade.
            this.SetSizeAndScrollAnimation(lastTextWidth, lastTextHeight, QueueMode.Format_Type.Free);
        }

        private void SetSizeAndScrollAnimation(double textWidth, double textHeight, QueueMode.Format_Type type)
        {
            if (this.storyboard != null)
            {
                this.storyboard.Stop();
                this.storyboard.Remove();
            }
            var textBlock = this.canvas.FindName("txt") as TextBlock;
            if (textBlock == null)
            {
                return;
            }
            textBlock.Width = double.NaN;
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            double top = 0;
            if (double.IsNaN(width))
            {
                return;
            }
            // Centred only when the text fits with a 3-pixel margin; for example, height 60 with
            // text height 20 gives top 20.
            if (!double.IsNaN(textHeight) && textHeight <= height - 3)
            {
                top =
                height / 2 - textHeight / 2;
                Canvas.SetTop(textBlock, top);
            }
            // A NaN text width is treated as fitting.
            if (double.IsNaN(textWidth) || textWidth < width - 3)
            {
                if (this.TextAlign == ETextAlign.Center)
                {
                    textBlock.Width = width;
                }
                else if (this.TextAlign == ETextAlign.Right)
                {
                    // For Right, the width grows past the control by the free space minus 20:
                    // width 300 with text 100 gives 480.
                    textBlock.Width = width + (width - textWidth) - 20;
                }

                // Only text that fits fades for the Call format; overlong text scrolls instead.
                if (type == QueueMode.Format_Type.Call)
                    this.SetShowAnimation(textBlock);

                return;
            }
            if (!this.IsScroll)
            {
                return;
            }
            double space = 100;
            // The divisor 110 sets the timing: a 300-pixel control with 500-pixel text gives about
            // 7.3 seconds per pass.
            double duration = (width + textWidth) / (space + 10);
            this.storyboard = new Storyboard();
            DoubleAnimationUsingPath toLeftAnimation = new DoubleAnimationUsingPath();
            toLeftAnimation.Source = PathAnimationSource.X;
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = false;
            Point startPoint = new Point(width + 5, 0);
            // The block's left edge stops at -5, so each pass moves width + 10 pixels whatever the
            // text length, while the duration still grows with textWidth.
            Point endPoint = new Point(-5, 0);
            toLeftAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            pathFigure.StartPoint = startPoint;
            // A zero-size arc is drawn as a straight line, giving linear X motion that
            // PathAnimationSource.X feeds into Canvas.Left.
            pathFigure.Segments.Add(new ArcSegment()
            {
                Point = endPoint,
                Size = new Size(0, 0),
                IsSmoothJoin = true,
                SweepDirection = SweepDirection.Counterclockwise
            });
            pathGeometry.Figures.Add(pathFigure);
            toLeftAnimation.PathGeometry = pathGeometry;
            Storyboard.SetTarget(toLeftAnimation, textBlock);
            Storyboard.SetTargetProperty(toLeftAnimation, new PropertyPath(Canvas.LeftProperty));
            this.storyboard.Children.Add(toLeftAnimation);
            this.storyboard.RepeatBehavior = RepeatBehavior.Forever;
            this.storyboard.Begin();
        }

        private void SetShowAnimation(FrameworkElement element)
        {
            if (this.storyboard != null)
            {
                this.storyboard.Stop();
                this.storyboard.Remove();
            }
            this.storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0.1;
            animation.To = 1;
            animation.Duration = new Duration(TimeSpan.FromSeconds(2));
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            this.storyboard.Children.Add(animation);
            // Four 2-second fades from 0.1 to 1 take 8 seconds in all; the default HoldEnd fill
            // then keeps opacity at 1.
            this.storyboard.RepeatBehavior = new RepeatBehavior(4);
            this.storyboard.Begin();
        }

        public static double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            // 96 is passed as the pixels-per-DIP argument, and the width includes trailing spaces.
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, Brushes.Black, 96);
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        public static double MeasureTextHeight(string text, double fontSize, string fontFamily)
        {
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, Brushes.Black, 96);
            return formattedText.Height;
        }

        /// <summary>
        /// Returns the XAML-declared txt field, not the block that SetText registers under that
        /// name.
        /// </summary>
        public TextBlock GetTextBlock()
        {
            return this.txt;
        }
    }
}
