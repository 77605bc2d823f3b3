/*
 * Builds a table-style list from HTML table markup in the element data, then polls an HTTP
 * endpoint for waiting records and shows them. Prepare turns the markup into GridView columns,
 * header templates, per-row cell selectors and container styles, and reads the poll interval. Play
 * or the list's Loaded event starts the timer. Each tick builds the request address once from the
 * enclosing ThroughScreenWindow, fetches JSON off the UI thread and pads the rows up to Rows. It
 * then adds a marquee animation to the shared storyboard for each queue text that is too wide for
 * its cell. ZeroMarginGridViewRowPresenter strips cell margins from the rows.
 */
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.NetWork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.PlayerComponent.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    [Description("passthroughwindowwait")]
    public class ThroughScreenList : Implements.BaseElementView
    {

        /// <summary>
        /// ScrollViewer.HorizontalOffset is read-only and cannot be animated, so this attached
        /// property forwards each new value to ScrollToHorizontalOffset. That lets a
        /// DoubleAnimation on it scroll a ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached(
                 "HorizontalOffset", typeof(double), typeof(ThroughScreenList), new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));
        /// <summary>
        /// Registered the same way as the horizontal property. SetTextAndAnimation only ever
        /// targets the horizontal one.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached(
       "VerticalOffset", typeof(double), typeof(ThroughScreenList), new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));
         /// <summary>
         /// Created in the constructor, but Prepare may replace it with a ListView parsed from
         /// XAML. Whichever instance is current at the end of Prepare is the one added to Children,
         /// measured and filled by the timer.
         /// </summary>
         ListView listview;

        protected static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Base address only. GetWaitByWinUrl appends the fixed path and the query with the window
        /// number and floor.
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 刷新间隔
        /// </summary>
        public int RefreshInterval { get; set; }

        /// <summary>
        /// Minimum number of rows shown. Timer_Tick pads shorter results with empty items. It is 0
        /// when "rows" is missing or unparseable, and then no padding happens.
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// Drives polling. Timer_Tick disables it for the whole tick and re-enables it afterwards
        /// only while the state is PLAYING, so ticks never overlap even when a request is slow.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// One storyboard holds the marquee animations of every cell. SetTextAndAnimation adds to
        /// it, ClearAnimation empties it, and Play, Stop and Pause act on all of them at once.
        /// </summary>
        private Storyboard storyboard = new Storyboard();
        private ElementData data;
        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        /// <summary>
        /// Targets that are not ScrollViewers keep the stored value but nothing scrolls.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
            }
        }
        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }

        /// <summary>
        /// The default list has hidden scroll bars, so an element without table content still shows
        /// an empty list. The timer stays disabled until Play or the list's Loaded event starts it,
        /// and Prepare later overwrites its interval.
        /// </summary>
        public ThroughScreenList()
        {
            this.listview = new ListView();
            ScrollViewer.SetHorizontalScrollBarVisibility(this.listview, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(this.listview, ScrollBarVisibility.Hidden);

            timer.Tick += Timer_Tick;
            timer.IsEnabled = false;
            this.RefreshInterval = 30;
        }

        /// <summary>
        /// The first tick comes one interval after Start, not immediately. Begin restarts any
        /// animations already in the storyboard from their start.
        /// </summary>
        public override void Play()
        {
            timer.Start();
            base.Play();
            if (storyboard != null) { storyboard.Begin(); }
        }

        /// <summary>
        /// Must run before Play. It rebuilds the list from the element data each time, and it sets
        /// the timer interval that Play relies on.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            data = element.ElementData;
            var property = element.ElementData["propertyData"];
            var isAddCircle = element.ElementData["isAddCircle"];
            var circleColor = element.ElementData["circleColor"];
            var borderWidth = element.ElementData["borderWidth"];
            var borderRadius = element.ElementData["borderRadius"];
            var background = element.ElementData["background"];
            var fontsize = data["fontsize"];
            var font = data["font"];
            var foreColor = data["forecolor"];
            // Stored for the query string built in GetWaitByWinUrl.
            floor = data["floor"];
            
            // Forward slashes become backslashes and the provider's file prefix is prepended. For
            // example, "img/bg.png" becomes FilePrefix + "img\bg.png". A missing file clears the
            // background, while an empty value leaves the current one untouched.
            if (!string.IsNullOrEmpty(background))
            {
                background = background.Replace("/", "\\");
                background = element.DataProvider.FilePrefix + background;

                if (System.IO.File.Exists(background))
                {
                    var img = Util.BitmapPool.GetBitmapNew(background);
                    this.Background = new ImageBrush { ImageSource = img };
                }
                else
                {
                    this.Background = null;
                }
            }

            // Cleared first so that a repeated Prepare does not stack a second list on top of the
            // old one.
            this.Children.Clear();
            bool isHideTableBorder;
            // A failed parse leaves false, so borders stay visible unless the flag is literally a
            // boolean string.
            bool.TryParse(data["isHideTableBorder"], out isHideTableBorder);
            this.Url = data["url"];
            int rows;
            int.TryParse(data["rows"], out rows);
            this.Rows = rows;

            var content = data["content"];

            // The content is HTML-encoded markup. After decoding it must be well-formed XML, or
            // LoadXml throws out of Prepare. SelectSingleNode("table") on the document matches
            // only a root element named table. Any other root falls into the fallback branch.
            if (!string.IsNullOrWhiteSpace(content))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(WebUtility.HtmlDecode(content));
                var body = doc.SelectSingleNode("table");
                GridView gridView;
                if (body != null)
                {
                    // The table's CSS is converted into XAML attributes, and the ListView is
                    // re-created by parsing them. This replaces the instance built in the
                    // constructor. If parsing the CSS fails, the previous list is kept.
                    var style = body.Attributes["style"].Value;
                    if (!string.IsNullOrEmpty(style))
                    {
                        ControlStyleFromCss css = new ControlStyleFromCss();
                        if (css.ParseCssStyle(style))
                        {
                            var xaml = string.Format(@"
<ListView xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
          xmlns:x = ""http://schemas.microsoft.com/winfx/2006/xaml"" 
          {0}/>", css.ToXamlString());
                            this.listview = XamlReader.Parse(xaml) as ListView;
                        }
                        // When the CSS sets no background, the list's background is cleared so the
                        // control's own Background image shows through.
                        if (!css.WpfStyleValues.ContainsKey("Background"))
                        { this.listview.Background = null; }
                    }
                    // BrushConverter accepts the same color names and #hex forms as XAML.
                    if (body.Attributes["bordercolor"] != null)
                    {
                        this.listview.BorderBrush = (Brush)new BrushConverter().ConvertFromString(body.Attributes["bordercolor"].Value);
                    }
                }
                else
                {
                    // Without a table root the list still gets columns from the first tr below. It
                    // uses a fixed size of 30 and a red border.
                    this.listview = new ListView();
                    this.listview.FontSize = 30;
                    this.listview.BorderBrush = Brushes.Red;
                }
                // Repeated here because the list may be a fresh instance that lacks the
                // constructor's settings.
                ScrollViewer.SetHorizontalScrollBarVisibility(this.listview, ScrollBarVisibility.Hidden);
                ScrollViewer.SetVerticalScrollBarVisibility(this.listview, ScrollBarVisibility.Hidden);

                gridView = new GridView();


                //“一”作为贯穿的统一高度，等宽字体的中文等于两倍英文
                string sampleChar = "一";
                FlowDirection dir = this.FlowDirection;
                Typeface tf = new Typeface(this.listview.FontFamily, this.listview.FontStyle, this.listview.FontWeight, this.listview.FontStretch);
                double listFontSize = this.listview.FontSize;
                Brush fontcolor = this.listview.Foreground;
                DpiScale myDpiScale = VisualTreeHelper.GetDpi(this.listview);
                var txtHeight = GetTextWidth(sampleChar, dir, tf, listFontSize, fontcolor, myDpiScale.PixelsPerDip);

                //解析成GridView
                var tr = doc.SelectSingleNode("descendant::tr");
                WpfStylesFromCss cellCss = new WpfStylesFromCss();

                // Maps each header td's name attribute to its column's selector. A duplicate name
                // makes Add throw. A body-row td whose name is not among the header names makes
                // the lookup below throw.
                Dictionary<string, TableCellTemplateSelector> selectors = new Dictionary<string, TableCellTemplateSelector>();
                // Wrapper for a single template root. The {0} placeholder receives the TextBlock
                // markup built per column.
                string dataTemplateXaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                                        xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                                        {0}
                                </DataTemplate > ";
                // tr is the first tr in document order and acts as the header row. Only its td
                // children become columns, so text nodes and other elements are skipped.
                foreach (XmlNode node in tr.ChildNodes)
                {
                    if (node.Name == "td")
                    {
                        // NaN means auto width. ArrangeColumnWidth only resizes columns that are
                        // still auto.
                        GridViewColumn column = new GridViewColumn { Width = double.NaN };
                        TableCellTemplateSelector selector = new TableCellTemplateSelector();
                        selectors.Add(node.Attributes["name"].Value, selector);
                        column.CellTemplateSelector = selector;
                        var cellXaml = @"
<TextBlock {0}/>";
                        StringBuilder sb = new StringBuilder();
                        // Each converted CSS pair becomes an attribute on the TextBlock. For
                        // example, {Foreground: Red} with header text "Name" yields <TextBlock
                        // Foreground="Red" Text="Name" />.
                        if (!string.IsNullOrEmpty(node.Attributes["style"].Value))
                        {
                            if (cellCss.ParseCssStyle(node.Attributes["style"].Value))
                            {
                                foreach (var item in cellCss.WpfStyleValues)
                                {
                                    sb.AppendFormat("{0}=\"{1}\" ", item.Key, item.Value);
                                }
                            }
                        }
                        sb.AppendFormat("Text=\"{0}\" ", node.InnerText);
                        var headerCellXaml = string.Format(dataTemplateXaml, string.Format(cellXaml, sb.ToString()));
                        // The cell markup only shapes the header. Body cells get their templates
                        // from the selector registered above.
                        column.HeaderTemplate = XamlReader.Parse(headerCellXaml) as DataTemplate;
                        gridView.Columns.Add(column);
                    }
                }
                // Every tr after the first is a body row, and i is 0 for the first of them. Each
                // td hands its row index, column name and style to that column's selector, so
                // templates can differ by row position.
                var trs = doc.SelectNodes("descendant::tr[position()>1]");
                if (trs != null)
                {
                    for (int i = 0; i < trs.Count; i++)
                    {
                        foreach (XmlNode td in trs[i].ChildNodes)
                        {
                            var name = td.Attributes["name"].Value;
                            var selector = selectors[name];
                            if (selector != null)
                            {
                                selector.ParseCellTemplate(i, name, td.Attributes["style"].Value);
                            };
                        }
                    }
                }

                // This runs before the header and row styles copy listview.BorderBrush, so hiding
                // the border also makes their cell borders transparent.
                if (isHideTableBorder)
                {
                    this.listview.BorderBrush = Brushes.Transparent;
                }

                // Headers get no background, no padding, thin borders, stretched content and the
                // list's border brush.
                Style columnHeaderContainerStyle = XamlReader.Parse(@"
<Style xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
       xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
       TargetType=""GridViewColumnHeader"">
</Style > ") as Style;
                columnHeaderContainerStyle.Setters.Add(new Setter(Panel.BackgroundProperty, null));
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.5, 1, 0.5, 1)));
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, this.listview.BorderBrush));
                // A Border around a ContentPresenter takes every value from the style through
                // TemplateBinding. On mouse-over, a trigger swaps in fixed translucent colors.
                var template = XamlReader.Parse(@"
<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
                 xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" 
                 TargetType=""{ x:Type GridViewColumnHeader}"">
    <Border x:Name = ""Bd"" BorderBrush = ""{TemplateBinding BorderBrush}"" BorderThickness = ""{TemplateBinding BorderThickness}"" Background = ""{TemplateBinding Background}"" Padding = ""{TemplateBinding Padding}"" SnapsToDevicePixels = ""true"" >
        <ContentPresenter HorizontalAlignment = ""{TemplateBinding HorizontalContentAlignment}"" SnapsToDevicePixels = ""{TemplateBinding SnapsToDevicePixels}"" VerticalAlignment = ""{TemplateBinding VerticalContentAlignment}"" />
    </Border >
    <ControlTemplate.Triggers >
        <Trigger Property = ""IsMouseOver"" Value = ""true"" >
            <Setter Property = ""BorderBrush"" TargetName = ""Bd"" Value = ""#80DADADA"" />
            <Setter Property = ""Background"" TargetName = ""Bd"" Value = ""#210080FF"" />
        </Trigger >
    </ControlTemplate.Triggers >
</ControlTemplate > ") as ControlTemplate;
                columnHeaderContainerStyle.Setters.Add(new Setter(Control.TemplateProperty, template));
                // A missing or unparseable flag counts as false, so headers are collapsed unless
                // showHeader is explicitly true.
                bool showHeader;
                bool.TryParse(data["showHeader"], out showHeader);
                if (!showHeader)
                { columnHeaderContainerStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed)); }
                gridView.ColumnHeaderContainerStyle = columnHeaderContainerStyle;

                this.listview.View = gridView;

                // Rows get zero padding and margin and stretched content, and they share the
                // list's border brush.
                Style rowContainerStyle = new Style { TargetType = typeof(ListViewItem) };
                rowContainerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
                rowContainerStyle.Setters.Add(new Setter(Control.MarginProperty, new Thickness(0)));
                rowContainerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1, 0.5, 1, 0.5)));
                rowContainerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
                rowContainerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
                // The XAML string names ZeroMarginGridViewRowPresenter through a clr-namespace
                // mapping. The mapping is built from the type itself, so the namespace and
                // assembly name always match where the class actually lives.
                var type = typeof(ZeroMarginGridViewRowPresenter);
                var assemblyName = type.Assembly.GetName();
                var ns = string.Format(@"xmlns:local=""clr-namespace:{0};assembly={1}""", type.Namespace, assemblyName.Name);

                // The border thickness is fixed inside the template at 1 horizontally and 0.5
                // vertically. The presenter takes the GridView columns so cells line up with the
                // headers.
                var rowTemplate = XamlReader.Parse(@"
<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" TargetType='{x:Type ListViewItem}' " + ns + @">
    <Border BorderThickness='1,0.5' BorderBrush=""{TemplateBinding BorderBrush}"" Margin=""{TemplateBinding Margin}"" Padding=""{TemplateBinding Padding}"">
        <local:ZeroMarginGridViewRowPresenter Content = ""{TemplateBinding Content}"" Columns = ""{TemplateBinding GridView.ColumnCollection}"" />
    </Border >
</ControlTemplate >") as ControlTemplate;
                rowTemplate.TargetType = typeof(ListViewItem);
                rowContainerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, this.listview.BorderBrush));
                rowContainerStyle.Setters.Add(new Setter(Control.TemplateProperty, rowTemplate));
                this.listview.ItemContainerStyle = rowContainerStyle;

                // Loaded arranges columns and starts the timer, and Unloaded clears the
                // animations. Both are attached only on the table path.
                this.listview.Loaded += Listview_Loaded;
                this.listview.Unloaded += Listview_Unloaded;
            }
            this.listview.Width = this.Width;
            this.Children.Add(this.listview);
            double refresh;
            // The interval is in seconds and defaults to 15 when missing or unparseable. For
            // example, "5" polls every 5 seconds.
            if (!double.TryParse(data["refreshInterval"], out refresh))
            {
                refresh = 15;
            }
            timer.Interval = TimeSpan.FromSeconds(refresh);
        }

        /// <summary>
        /// The animations stay in the storyboard until ClearAnimation runs, so a later Play
        /// restarts them.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            timer.Stop();
            storyboard.Stop();
        }

        /// <summary>
        /// Play calls Begin, which restarts the storyboard rather than resuming from the paused
        /// position.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            timer.Stop();
            storyboard.Pause();
        }

        /// <summary>
        /// Cached request address. Once it is non-empty it is never rebuilt, so later changes to
        /// Url, floor or the window number are not picked up.
        /// </summary>
        private string getwaitbywin;
        private string floor;
        /// <summary>
        /// Prefers the parent element's view when it is a ThroughScreenWindow, and otherwise falls
        /// back to NYVisualTreeHelper.FindUncle. With no window or an empty window number it
        /// returns null, and Timer_Tick skips that tick.
        /// </summary>
        private string GetWaitByWinUrl()
        {
            if (string.IsNullOrEmpty(getwaitbywin))
            {
                ThroughScreenWindow window = null;
                var parent = element.Parent;
                if (parent.View is ThroughScreenWindow)
                {
                    window = parent.View as ThroughScreenWindow;
                }
                else
                {
                    window = NYVisualTreeHelper.FindUncle<ThroughScreenWindow>(this);
                }
                if (window != null)
                {
                    var win = window.GetWinNumber();
                    if (!string.IsNullOrEmpty(win))
                    {
                        this.getwaitbywin = string.Format("{0}/sw.aspx?responderid=queuerecord&action=getwaitbywin&win={1}&floor={2}", this.Url, win, this.floor);
                    }
                }
            }
            return this.getwaitbywin;
        }

        /// <summary>
        /// 调整列宽度，如果有的话
        /// </summary>
        private void ArrangeColumnWidth()
        {
            // Starts from the list's laid-out width, so it gives useful results only after layout.
            double listActualWidth = this.listview.ActualWidth;

            GridViewColumnCollection columns = ((GridView)this.listview.View).Columns;
            GridViewColumn widest = null;
            double max = 0;
            double totalActual = 0;
            foreach (GridViewColumn col in columns)
            {
                double colActualWidth = col.ActualWidth;
                if (col.Width.Equals(double.NaN) && colActualWidth > max)
                {
                    widest = col;
                    max = colActualWidth;
                }
                totalActual += colActualWidth;
            }
            // Only the widest auto column is considered. If the columns overflow, every column
            // gets an equal share: list 600, total 700 and 3 columns gives 200 each. Otherwise the
            // widest column absorbs the spare room: list 800 with columns 200, 150 and 100 makes
            // the first one 800 - 450 + 200 = 550. That width never goes below 100.
            if (widest != null)
            {
                if (totalActual >= listActualWidth)
                {
                    //超宽，平均列设置为列宽
                    double newWidth = listActualWidth / columns.Count;
                    foreach (GridViewColumn col in columns)
                    {
                        col.Width = newWidth;
                    }
                }
                else
                {
                    double newWidth = (listActualWidth - totalActual + max);
                    if (newWidth < 100)
                    {
                        newWidth = 100;
                    }
                    widest.Width = newWidth;
                }
            }
        }

        /// <summary>
        /// 计算空格宽度
        /// </summary>
        /// <param name="flowDirection"></param>
        /// <param name="tf"></param>
        /// <param name="fontsize"></param>
        /// <param name="foreground"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        private double GetWhiteSpaceWidth(FlowDirection flowDirection, Typeface tf, double fontsize, Brush foreground, double dpi)
        {
            // A lone space counts as trailing whitespace, so Width would report 0.
            // WidthIncludingTrailingWhitespace returns its real advance.
            return new FormattedText(" ",
                    CultureInfo.InvariantCulture, flowDirection,
                    tf, fontsize,
                    foreground,
                    new NumberSubstitution(NumberCultureSource.User, CultureInfo.CurrentCulture, NumberSubstitutionMethod.AsCulture), TextFormattingMode.Ideal, dpi)
                //计算空白字符需要用大于1的值
            { Trimming = TextTrimming.None }.WidthIncludingTrailingWhitespace;
        }
        /// <summary>
        /// 计算需要多宽
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="flowDirection"></param>
        /// <param name="tf"></param>
        /// <param name="fontsize"></param>
        /// <param name="foreground"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        private double GetTextWidth(string txt, FlowDirection flowDirection, Typeface tf, double fontsize, Brush foreground, double dpi)
        {
            // Width excludes trailing whitespace, so text ending in spaces measures narrower than
            // it is drawn.
            return new FormattedText(txt,
                    CultureInfo.InvariantCulture, flowDirection,
                    tf, fontsize,
                    foreground,
                    new NumberSubstitution(NumberCultureSource.User, CultureInfo.CurrentCulture, NumberSubstitutionMethod.AsCulture), TextFormattingMode.Ideal, dpi)
            { Trimming = TextTrimming.None }.Width;
        }

        /// <summary>
        /// Text that fits is set directly. Wider text is padded with spaces on both sides and
        /// scrolled across by an animation added to the shared storyboard. The caller must Begin
        /// the storyboard after adding all cells. Only "rl" sets a target property.
        /// </summary>
        private void SetTextAndAnimation(ScrollViewer sv, string text, string direction = "rl")
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Text is measured with the TextBox's own font and DPI, so padding and width match
            // what is drawn.
            var txtBox = NYVisualTreeHelper.FindVisualChild<TextBox>(sv);
            var viewWidth = sv.ActualWidth;
            //前后补空格，保证完整滚过
            StringBuilder sb = new StringBuilder();
            FormattedText ft = new FormattedText(" ",
                    CultureInfo.InvariantCulture, txtBox.FlowDirection,
                    new Typeface(txtBox.FontFamily, txtBox.FontStyle, txtBox.FontWeight, txtBox.FontStretch), txtBox.FontSize,
                    txtBox.Foreground,
                    new NumberSubstitution(NumberCultureSource.User, CultureInfo.CurrentCulture, NumberSubstitutionMethod.AsCulture), TextFormattingMode.Ideal, VisualTreeHelper.GetDpi(txtBox).PixelsPerDip)
                //计算空白字符需要用大于1的值
            { Trimming = TextTrimming.None };
            FormattedText realSize = new FormattedText(text,
                    CultureInfo.InvariantCulture, txtBox.FlowDirection,
                    new Typeface(txtBox.FontFamily, txtBox.FontStyle, txtBox.FontWeight, txtBox.FontStretch), txtBox.FontSize,
                    txtBox.Foreground,
                    new NumberSubstitution(NumberCultureSource.User, CultureInfo.CurrentCulture, NumberSubstitutionMethod.AsCulture), TextFormattingMode.Ideal, VisualTreeHelper.GetDpi(txtBox).PixelsPerDip)
            { Trimming = TextTrimming.None };

            if (realSize.Width >= viewWidth)
            {
                // Enough spaces to fill the view on each side, so the text starts fully off-screen
                // and leaves fully. For example, a 200 px view with 5 px spaces gives 40 spaces.
                int count = (int)Math.Ceiling(viewWidth / ft.WidthIncludingTrailingWhitespace);
                sb.Capacity = count;
                // Setting Length pads with '\0' characters, so the loop overwrites them with real
                // spaces.
                sb.Length = count;
                for (int i = 0; i < sb.Capacity; i++)
                {
                    sb[i] = ' ';
                }

                txtBox.Text = string.Format("{0}{1}{2}", sb.ToString(), text, sb.ToString());
                // Forces layout so ExtentWidth includes the padded text before the scroll end is
                // computed.
                sv.UpdateLayout();
                double from = 0;
                double to = 0;
                PropertyPath property = null;
                if (direction == "rl")
                {
                    // The end offset is the maximum scroll position. For example, an extent of
                    // 1000 in a 200 px view gives 800, which at 80 px/s lasts 10 s.
                    to = sv.ExtentWidth - sv.ActualWidth;
                    property = new PropertyPath(HorizontalOffsetProperty);
                }

                //速度为80PX每秒，最少需要2秒
                double span = Math.Abs(from - to) / 80;
                if (span < 2) { span = 2; }

                DoubleAnimation doubleAnimation = new DoubleAnimation
                {
                    From = from,
                    To = to,
                    Duration = new Duration(TimeSpan.FromSeconds(span)),
                    AutoReverse = false,
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // Target and property are attached to the animation itself, and the shared
                // storyboard drives it once begun.
                this.storyboard.Children.Add(doubleAnimation);
                Storyboard.SetTarget(doubleAnimation, sv);
                Storyboard.SetTargetProperty(doubleAnimation, property);
            }
            else
            {
                txtBox.Text = text;
            }
        }

        /// <summary>
        /// Removes the running clock and every child animation, so the next rebuild starts empty
        /// instead of stacking animations. Runs on Unloaded, on an empty result, and before each
        /// rebuild.
        /// </summary>
        private void ClearAnimation()
        {
            storyboard.Stop();

            storyboard.ApplyAnimationClock(HorizontalOffsetProperty, null);
            storyboard.Children.Clear();
            storyboard.ClearValue(Storyboard.TargetPropertyProperty);
        }

        private void Listview_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearAnimation();
        }

        /// <summary>
        /// Column widths are arranged at Loaded priority, after the cells have actual widths.
        /// Starting the timer here means polling begins once the list is in the tree.
        /// </summary>
        private void Listview_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ArrangeColumnWidth();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
            timer.Start();
        }

        /// <summary>
        /// Disabling the timer first keeps a slow request from overlapping the next tick. The early
        /// return and any exception both still reach the finally block, so the timer is re-enabled
        /// whenever the state is PLAYING.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                timer.IsEnabled = false;
                var getWaitByWin = GetWaitByWinUrl();
                if (string.IsNullOrEmpty(getWaitByWin))
                { return; }

                nlog.Debug(getWaitByWin);
                #region  发送请求
                HttpClient http = new HttpClient();
                // The blocking HTTP call runs on a pool thread, and the await resumes on the UI
                // thread so the list can be updated.
                var result = await System.Threading.Tasks.Task.Run(() => http.Get(getWaitByWin, 10000, null));
                if (!string.IsNullOrEmpty(result))
                {
                    var responseObj = JObject.Parse(result);
                    // Expects "first" as a boolean success flag and "second" as the record array.
                    // A missing or non-boolean "first" throws, and the catch logs it.
                    if ((bool)responseObj["first"])
                    {
                        if (responseObj["second"] != null)
                        {
                            var soure = JsonConvert.DeserializeObject<List<TypeWaitPersonModel>>(responseObj["second"].ToString());
                            // A JSON null deserializes to null and is treated as an empty list.
                            if (soure == null) { soure = new List<TypeWaitPersonModel>(); }
                            nlog.Debug("找到{0}条等待业务", soure.Count);
                            //不够Rows行的，补齐行
                            int count = soure.Count;
                            // Short results are padded with empty tuples. With Rows 5 and 3
                            // records, two blanks are added so the table keeps its height.
                            if (count < this.Rows)
                            {
                                List<object> padList = new List<object>();
                                padList.AddRange(soure);
                                for (int i = 0; i < (this.Rows - count); i++)
                                {
                                    padList.Add(new Tuple<string, string>(string.Empty, string.Empty));
                                }
                                this.listview.ItemsSource = padList;
                            }
                            else
                            {
                                this.listview.ItemsSource = soure;
                            }
                            if (soure == null || soure.Count == 0)
                            {
                                //清空资源和queue的动画
                                this.ClearAnimation();
                                nlog.Debug("没有业务，清除动画");
                                return;
                            }
                            else
                            {
                                //生成Queue的动画
                                this.listview.UpdateLayout();
                                // Layout is forced so ArrangeColumnWidth sees the widths the new
                                // rows produce.
                                this.ArrangeColumnWidth();
                                // Runs at Loaded priority so the row templates exist before their
                                // ScrollViewers are searched.
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                                {
                                    this.ClearAnimation();
                                    List<ScrollViewer> views = new List<ScrollViewer>();
                                    NYVisualTreeHelper.FindAllVisualChild(this.listview, views, (d) =>
                                    {
                                        // Only ScrollViewers tagged "b" in the cell templates
                                        // receive queue text.
                                        return (string)(d as FrameworkElement).Tag == "b";
                                    });
                                    foreach (var s in views)
                                    {
                                        // Padding rows carry tuples, so this check skips them.
                                        if (s.DataContext is TypeWaitPersonModel)
                                        {
                                            TypeWaitPersonModel waitModel = s.DataContext as TypeWaitPersonModel;
                                            this.SetTextAndAnimation(s, waitModel.Queue, "rl");
                                            nlog.Debug("对 {0} 生成动画", waitModel.Queue);
                                        }
                                    }
                                    storyboard.Begin();
                                }));
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
            finally
            {
                // Polling stops for good when the control is not playing, until Play or Loaded
                // starts the timer again.
                timer.IsEnabled = CurrentState == Implements.PlayState.PLAYING;
            }
        }
    }
    /// <summary>
    /// A row presenter that clears the margin of every cell it hosts.
    /// </summary>
    public class ZeroMarginGridViewRowPresenter : GridViewRowPresenter
    {

        Thickness zeroThickness = new Thickness(0);

        /// <summary>
        /// The flag makes the margin reset run only on the first arrange. Cells created after that
        /// keep whatever margin they were given.
        /// </summary>
        bool isArranged = false;

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size r = base.ArrangeOverride(arrangeSize);
            if (!this.isArranged)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(this);

                for (int i = 0; i < childCount; i++)
                {
                    (this.GetVisualChild(i) as FrameworkElement).Margin = this.zeroThickness;
                }
                this.isArranged = true;
            }
            return r;
        }
    }
}
