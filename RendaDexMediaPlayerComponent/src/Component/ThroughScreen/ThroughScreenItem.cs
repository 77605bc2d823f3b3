/*
 * Shows a queue-calling text overlay. Prepare reads the circle and border settings, an optional
 * background image and a JSON block of word lines for each queue state, then renders the Free
 * state at once. SetCallStatus turns one state's word lines into XAML Runs with the caller's
 * values filled in, measures the block's size and hands the parsed TextBlock to the single
 * BorderTextElement child on the dispatcher. Play records every item as WAITING and raises the
 * view to the top-mask layer. With no items, Play reports empty completion instead, and Stop
 * resets the status and collapses the view.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.ThroughScreen.Elements;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using Brushes = System.Windows.Media.Brushes;
using ListBox = System.Windows.Controls.ListBox;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    [Description("throughscreenitem")]
    public class ThroughScreenItem : BaseElementView, Core.IStatusable
    {
        /// <summary>
        /// Full path of the background image, set only when the file exists and has been registered
        /// with BitmapPool, so Play can fetch it from the pool.
        /// </summary>
        private string background;
        private ElementStatus CurrentStatus;
        private ElementData data;
        private string CurrentPlayItem;
        private BorderTextElement textElement;

        /// <summary>
        /// Deserialized from the propertyData JSON in Prepare; stays null when that JSON is blank
        /// or fails to parse, and then GetQWords returns null and SetCallStatus draws nothing.
        /// </summary>
        QueueMode.Queue_properties queue_properties;

        /// <summary>
        /// Raw circle and border settings from the element data, passed unchanged to
        /// BorderTextElement.SetText on every render.
        /// </summary>
        string iscircle = "";
        string circleColor = "";
        string borderWidth = "";
        string borderRadius = "";

        public ThroughScreenItem()
        {
            // One text element is created here and reused; each SetCallStatus replaces its content
            // rather than adding children.
            textElement = new BorderTextElement();
            // Not hit-testable, so mouse input passes through the overlay to whatever lies beneath
            // it.
            this.IsHitTestVisible = false;
            this.Children.Add(textElement);
        }

        public override void Prepare()
        {
            //split content para in queue_properties
            var value = element.ElementData.Content;
            var propertyData = element.ElementData["propertyData"];

            iscircle = element.ElementData["isAddCircle"];
            circleColor = element.ElementData["circleColor"];
            borderWidth = element.ElementData["borderWidth"];
            borderRadius = element.ElementData["borderRadius"];

            var backgroundPath = element.ElementData["background"];
            if (!string.IsNullOrEmpty(backgroundPath))
            {
                // Forward slashes become backslashes before the provider's FilePrefix is
                // prepended, giving a local Windows path whose existence is then checked.
                backgroundPath = backgroundPath.Replace(@"/", @"\");
                backgroundPath = element.DataProvider.FilePrefix + backgroundPath;
                if (System.IO.File.Exists(backgroundPath))
                {
                    BitmapPool.RegisterBitmap(backgroundPath);
                    this.background = backgroundPath;
                }
            }

            if (string.IsNullOrWhiteSpace(propertyData)) return;
            try
            {
                queue_properties = JsonHelper.DeserializeObject<QueueMode.Queue_properties>(propertyData);
                // Draws the idle Free-state text right after loading, with every placeholder
                // replaced by an empty string.
                SetCallStatus(QueueMode.Format_Type.Free, "", "", "", "");
            }
            catch (Exception ex)
            {
                // A malformed propertyData is logged rather than thrown, so Prepare still
                // completes and the element simply shows no text.
                LogManger.log.Error(ex);
            }
        }

        public override void Play()
        {
            data = element.ElementData;
            Panel.SetZIndex(this, Core.ElementZIndex.TopMask);

            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            // Each item starts as WAITING; Stop later passes this status to ResetPlayStatus.
            foreach (ItemData item in data.Items ?? new List<ItemData>())
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["content"],
                    Status = "WAITING"
                });
            }

            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // Completion is queued on the dispatcher rather than called inline, so the caller
                // of Play returns before the element reports itself empty.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.element.EmptyComplate();
                }));
                return;
            }
            this.Visibility = Visibility.Visible;
            CurrentState = PlayState.PLAYING;
            if (!string.IsNullOrEmpty(this.background))
            {
                this.Background = new ImageBrush(BitmapPool.GetBitmap(this.background));
                this.Visibility = Visibility.Visible;
            }
        }

        private void LoadModel(ItemData item, ref TextModel model)
        {
            // Colors are packed 0xRRGGBB integers. For example, 16744448 (0xFF8000) splits into
            // R=0xFF, G=0x80 and B=0x00 through the shifts and masks below.
            int color = 0xff0000;
            int bgColor = 0x000;
            // int.TryParse writes 0 to its out argument on failure, so a missing or non-numeric
            // value gives black, not the initial value.
            int.TryParse(item["forecolor"], out color);
            int.TryParse(item["backcolor"], out bgColor);
            model.Background = System.Windows.Media.Color.FromRgb((byte)(bgColor >> 16),
                (byte)((bgColor & 0xff00) >> 8), (byte)(bgColor & 0xff));
            model.Foreground = System.Windows.Media.Color.FromRgb((byte)(color >> 16),
                (byte)((color & 0xff00) >> 8), (byte)(color & 0xff));
            model.Content = item["content"];


            var cut = 0;
            int.TryParse(item["len"], out cut);
            model.CutLen = cut;
            model.FontName = item["fontName"];
            var size = 0.0;
            double.TryParse(item["fontsize"], out size);
            model.FontSize = size;
            // bool.TryParse sets false on failure, so reusing one variable is fine: each flag
            // reflects only its own key.
            var isbool = false;
            bool.TryParse(item["transparent"], out isbool);
            model.IsTransparent = isbool;
            bool.TryParse(item["bold"], out isbool);
            model.IsBold = isbool;
            bool.TryParse(item["underline"], out isbool);
            model.IsUnderLine = isbool;
            bool.TryParse(item["strikeout"], out isbool);
            model.IsStrickout = isbool;
            bool.TryParse(item["italic"], out isbool);
            model.IsItalic = isbool;
            bool.TryParse(item["stretch"], out isbool);
            model.IsStretch = isbool;
            TextModel.AlignType pos;
            // Enum.TryParse leaves pos at the enum's default value when the text does not match a
            // member name.
            Enum.TryParse(item["position"], out pos);
            model.Align = pos;
        }

        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
                base.Pause();
        }

        public override void Stop()
        {
            // The status is reset even when nothing is playing; only the base stop and the
            // collapse depend on the play state.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING ||
                CurrentState == PlayState.PAUSED)
            {
                base.Stop();
                this.Visibility = Visibility.Collapsed;
            }
        }

        public override void Release()
        {
            // Release stops first so a playing or paused element is collapsed before base
            // resources are released.
            this.Stop();
            base.Release();
        }

        public ElementStatus GetStatus()
        {
            return this.CurrentStatus;
        }

        public void SetCallStatus(QueueMode.Format_Type type, string name, string ticket, string window, string winName)
        {
            // The type picks which state's word lines to render; a state with no lines leaves the
            // current text unchanged.
            var list = GetQWords(type);
            if (list == null || list.Count < 1)
                return;

            double textWidth = 0;
            double textHeight = 0;

            var islinebreak = false;

            StringBuilder textxaml = new StringBuilder();
            foreach (QueueMode.qWord w in list)
            {
                /*
                 【ticket】：表示号码
    【name】： 表示顾客姓名
    【window】：表示窗口号
    【winName】：表示服务窗口名
                 */

                var text = w.Text.Replace("{ticket}", string.IsNullOrEmpty(ticket) ? "" : ticket)
                    .Replace("{window}", string.IsNullOrEmpty(window) ? "" : window)
                    .Replace("{winName}", string.IsNullOrEmpty(winName) ? "" : winName)
                    .Replace("{name}", string.IsNullOrEmpty(name) ? "" : name);

                // Matching is case-insensitive and allows just one of bold, italic or underline
                // per word; any other value adds no style attribute.
                var fontStyle = "";
                if (!string.IsNullOrWhiteSpace(w.FontStyle))
                {
                    if (w.FontStyle.ToLower() == "bold")
                    {
                        fontStyle = " FontWeight=\"Bold\" ";
                    }
                    else if (w.FontStyle.ToLower() == "italic")
                    {
                        fontStyle = " FontStyle=\"Italic\" ";
                    }
                    else if (w.FontStyle.ToLower() == "underline")
                    {
                        fontStyle = " TextDecorations=\"Underline\" ";
                    }
                }

                // Every attribute value goes through XamlAttributeValue, so quotes, angle brackets
                // and ampersands in caller text cannot break the XAML markup.
                textxaml.Append(
                 $"<Run Foreground=\"{XamlAttributeValue(w.FontColor)}\" FontFamily=\"{XamlAttributeValue(w.FontName)}\" FontSize=\"{XamlAttributeValue(w.FontSize)}\" {fontStyle} Text=\"{XamlAttributeValue(text)}\"></Run>");

                double width = BorderTextElement.MeasureTextWidth(text, Convert.ToDouble(w.FontSize), w.FontName);
                double height = BorderTextElement.MeasureTextHeight(text, Convert.ToDouble(w.FontSize), w.FontName);

                // This approximates the block size. Words on one line add their widths and keep
                // the tallest height, while the first word after a break adds its height and
                // widens only past the current maximum. Example: a line of 100 and 50 wide at 20
                // high, then a break and an 80-wide word at 30 high, gives width 150 and height
                // 50.
                if (islinebreak)
                {
                    textWidth = Math.Max(width, textWidth);
                    textHeight += height;
                    islinebreak = false;
                }
                else
                {
                    textWidth += width;
                    textHeight = Math.Max(height, textHeight);
                }

                if (w.HasLineBreak)
                {
                    textxaml.Append("<LineBreak/>");
                    islinebreak = true;
                }

            }

            // The Runs are wrapped in a centered TextBlock in the WPF presentation namespace,
            // which XamlReader needs to resolve Run and LineBreak.
            var sr = new StringReader($"<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'  TextAlignment=\"Center\"  VerticalAlignment=\"Center\" >{textxaml}</TextBlock>");
            var xr = new XmlTextReader(sr);
            var tb = XamlReader.Load(xr) as TextBlock;
            // Only the hand-off to the text element is marshalled to the UI thread; the parsing
            // and measuring above run on the calling thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                textElement.SetText(tb, textWidth, textHeight, iscircle, circleColor, borderWidth, borderRadius, type);
            }));
        }

        private static string XamlAttributeValue(object value)
        {
            // SecurityElement.Escape turns <, >, &, " and ' into XML entities. A leading "{" gets
            // a "{}" prefix so XAML reads the value as literal text, not a markup extension; for
            // example "{A12}" becomes "{}{A12}".
            var s = SecurityElement.Escape(Convert.ToString(value)) ?? "";
            return s.StartsWith("{") ? "{}" + s : s;
        }

        List<QueueMode.qWord> GetQWords(QueueMode.Format_Type type)
        {
            // Returns the Lines of the section matching the type, or null when the properties are
            // not loaded or that section is missing or empty.
            if (queue_properties == null) return null;
            List<QueueMode.qWord> list = null;
            if (type == QueueMode.Format_Type.Free && queue_properties.Free != null && queue_properties.Free.Lines.Count > 0)
            {
                list = queue_properties.Free.Lines;
            }
            else if (type == QueueMode.Format_Type.Call && queue_properties.Call != null && queue_properties.Call.Lines.Count > 0)
            {
                list = queue_properties.Call.Lines;
            }
            else if (type == QueueMode.Format_Type.Wait && queue_properties.Wait != null && queue_properties.Wait.Lines.Count > 0)
            {
                list = queue_properties.Wait.Lines;
            }
            else if (type == QueueMode.Format_Type.Work && queue_properties.Work != null && queue_properties.Work.Lines.Count > 0)
            {
                list = queue_properties.Work.Lines;
            }
            else if (type == QueueMode.Format_Type.Pause && queue_properties.Pause != null && queue_properties.Pause.Lines.Count > 0)
            {
                list = queue_properties.Pause.Lines;
            }
            return list;
        }
    }
}
