using System.Windows.Media;

namespace RendaDex.Media.Model.Other
{
    /// <summary>How a text is shown: its content, font, colours, style flags and alignment.</summary>
    public class TextModel
    {
        /// <summary>The alignments a program names (parsed from its position keys).</summary>
        public enum AlignType
        {
            Center,
            Align_Top,
            Align_Center,
            Align_Bottom
        }

        public string Content { get; set; }

        public string FontName { get; set; }

        public double FontSize { get; set; }

        public Color Foreground { get; set; }

        public Color Background { get; set; }

        /// <summary>Seconds each page is shown.</summary>
        public int CutLen { get; set; }

        public bool IsTransparent { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public bool IsUnderLine { get; set; }

        public bool IsStrickout { get; set; }

        public bool IsStretch { get; set; }

        public AlignType Align { get; set; }

        public AlignType HorizontalAlignment { get; set; }

        public AlignType VerticalAlignment { get; set; }

        /// <summary>The program's horizontal position text, as given.</summary>
        public string HAlign { get; set; }

        /// <summary>The program's vertical position text, as given.</summary>
        public string VAlign { get; set; }
    }
}
