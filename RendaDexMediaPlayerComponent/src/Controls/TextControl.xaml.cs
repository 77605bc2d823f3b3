/*
 * Shows the model's text in a paged flow-document viewer and moves forward one page per timer
 * tick, raising PlayOver when the last page is reached. A caller sets Size and Model, then calls
 * Initialize to build the document and set the tick interval, then Show to jump to page 1 and
 * start the timer. PausePlay toggles the timer and Stop halts it. The timer is the only state that
 * page turning shares with the rest of the control.
 */
using RendaDex.Media.Model.Other;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;



namespace RendaDex.Media.PlayerComponent.Controls
{
    public partial class TextControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Created disabled in the constructor; Initialize sets its Interval, so Show should follow
        /// Initialize.
        /// </summary>
        private DispatcherTimer mTimer;

        public System.Windows.Size Size
        {
            get;
            set;
        }

        public TextModel Model
        {
            get;
            set;
        }

        public event PlayOverEventHandler PlayOver;

        public TextControl()
        {
            InitializeComponent();
            mTimer = new DispatcherTimer();
            mTimer.Tick += new EventHandler(TurnPages);
            mTimer.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing unless both Size dimensions are positive and Model is set, so any earlier
        /// document stays in place.
        /// </summary>
        public void Initialize()
        {
            if (Size.Width <= 0 || Size.Height <= 0)
            {
                return;
            }

            if (Model == null)
            {
                return;
            }

            this.txtContent.Document = null;
            this.txtContent.Foreground = new SolidColorBrush(Model.Foreground);
            this.txtContent.Background = Model.IsTransparent ? new SolidColorBrush(Colors.Transparent) : new SolidColorBrush(Model.Background);
            this.txtContent.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            var verticalAlignment = VerticalAlignment.Stretch;

            // Any AlignType other than the three listed keeps Stretch.
            switch (Model.VerticalAlignment)
            {
                case TextModel.AlignType.Align_Top:
                    verticalAlignment = VerticalAlignment.Top;
                    break;
                case TextModel.AlignType.Align_Center:
                    verticalAlignment = VerticalAlignment.Center;
                    break;
                case TextModel.AlignType.Align_Bottom:
                    verticalAlignment = VerticalAlignment.Bottom;
                    break;
            }

            this.txtContent.VerticalAlignment = verticalAlignment;
            // A CutLen of zero or less falls back to one second per page: CutLen 0 gives a 1 s
            // interval, and CutLen 5 gives 5 s.
            mTimer.Interval = TimeSpan.FromSeconds(Model.CutLen <= 0 ? 1 : Model.CutLen);

            var flowDocument = new FlowDocument();//创建面板
            // A column as wide as the primary screen keeps each page to a single column of text.
            flowDocument.ColumnWidth = SystemParameters.FullPrimaryScreenWidth;//定义列宽
            var paragraph = new Paragraph();
            paragraph.FontFamily = new FontFamily(Model.FontName);//设置字形
            paragraph.FontStyle = Model.IsItalic ? FontStyles.Italic : FontStyles.Normal;//设置斜体
            paragraph.FontWeight = Model.IsBold ? FontWeights.Bold : FontWeights.Normal;//设置加粗
            paragraph.FontSize = Model.FontSize;//设置字体大小
            if (Model.IsStrickout)
            {
                paragraph.TextDecorations.Add(TextDecorations.Strikethrough);
            }
            if (Model.IsUnderLine)
            {
                paragraph.TextDecorations.Add(TextDecorations.Underline);
            }
            paragraph.FontSize = Model.FontSize;//设置字体大小
            // Each newline-separated piece becomes its own run followed by a LineBreak, so "a\nb"
            // yields a, break, b, break. A carriage return before the newline stays in the text.
            foreach (var item in Model.Content.Split('\n'))
            {
                paragraph.Inlines.Add(item);//添加文本内容                    
                paragraph.Inlines.Add(new LineBreak());//换行
            }
            flowDocument.Blocks.Add(paragraph);//添加算选到主面板
            this.txtContent.Document = flowDocument;//将所有主面板添加到控件内，这样我们才能实现滚动效果
        }

        /// <summary>
        /// Always restarts from the first page; the first turn happens one Interval later.
        /// </summary>
        public void Show()
        {
            this.txtContent.GoToPage(1);
            mTimer.Start();
        }

        /// <summary>
        /// Flips the timer between running and stopped, so a second call resumes paging from the
        /// current page.
        /// </summary>
        public void PausePlay()
        {
            mTimer.IsEnabled = !mTimer.IsEnabled;
        }

        public void Stop()
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on each tick and moves forward one page until the viewer's current page equals its
        /// page count. Then, when a handler is attached, it stops the timer and raises
        /// PlayOver(false).
        /// </summary>
        private void TurnPages(object sender, EventArgs e)
        {
            if (this.txtContent.MasterPageNumber == txtContent.PageCount)
            {
                if (PlayOver != null)
                {
                    mTimer.Stop();
                    PlayOver(false);
                }
            }
            else
            {
                if (this.txtContent.CanGoToNextPage)
                {
                    this.txtContent.NextPage();
                }
            }
        }
    }
}
