/*
 * Reads the look of one cell of an agenda table, given as HTML that must also be well-formed XML,
 * and turns it into WPF values: font size, brushes, border weight, alignment and bold, italic and
 * underline flags. Four string readers (cell attribute, cell style, table style, table attribute)
 * parse the whole markup again on every call and return an empty string for a missing node, a
 * missing value or a parse failure. The typed getters try the cell's inline style first, then the
 * first table's style or attribute, then a fixed default. No state is shared apart from the
 * read-only defaults, so calls can come in any order.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace RendaDex.Media.PlayerComponent.Component.Meeting
{
    # region 会议议程表格辅助类

    // 会议议程表格辅助类
    public static class MeetingTableHelper
    {
        //默认文字高度
        static readonly double _DEFAULT_FONT_SIZE = 14;

        //默认背景颜色
        static readonly string _DEFAULT_BACKGROUND_COLOR = "transparent";

        //默认前景颜色(文字颜色)
        static readonly string _DEFAULT_FOREGROUND_COLOR = "#000000";

        //默认边框颜色
        static readonly string _DEFAULT_BORDER_COLOR = "#000000";

        //默认边框粗细
        static readonly double _DEFAULT_BORDER_WEIGHT = 1;

        //文字水平对齐方式
        public enum ETextAlign
        {
            /// <summary>
            /// Center is also the result for every alignment value other than left or right,
            /// including an empty one.
            /// </summary>
            Center,
            Left,
            Right
        }

        // 获取一个单元格的属性值(例如：colspan/rowspan)
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        // attributeName：属性名
        public static String GetCellAttribute(String programContent, int rowIndex, int colIndex, String attributeName)
        {
            // The empty string is the only "not found" result; callers test it with IsNullOrEmpty
            // to move to the next fallback level.
            var value = "";

            // Any parse error, such as an unclosed <br> or other markup that is not well-formed
            // XML, is swallowed and yields the empty string.
            try
            {
                if (!string.IsNullOrEmpty(programContent))
                {
                    //去掉<br />
                    var root = XDocument.Parse(programContent.Replace("<br />", ""));

                    // Rows are counted from zero over every tr in document order, so rows of a
                    // nested table also take an index; a negative or too-large rowIndex gives null
                    // and so the empty string.
                    var xRow = root.Descendants("tr").Where((o, index) => index == rowIndex).FirstOrDefault();
                    if (xRow == null)
                    {
                        return value;
                    }

                    // Cells are counted from zero over the td descendants of that row; th elements
                    // are not counted.
                    var xCell = xRow.Descendants("td").Where((o, index) => index == colIndex).FirstOrDefault();
                    if (xCell == null)
                    {
                        return value;
                    }

                    var attribute = xCell.Attribute(attributeName);
                    // An attribute that is present but empty is treated the same as a missing one.
                    if (attribute == null || String.IsNullOrEmpty(attribute.Value))
                        return value;

                    return attribute.Value;
                }
            }
            catch
            {
            }

            return value;
        }

        // 获取一个单元格的样式值
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        // styleName：样式名
        public static String GetCellStyle(String programContent, int rowIndex, int colIndex, String styleName)
        {
            var value = "";

            try
            {
                if (!string.IsNullOrEmpty(programContent))
                {
                    //去掉<br />
                    var root = XDocument.Parse(programContent.Replace("<br />", ""));

                    var xRow = root.Descendants("tr").Where((o, index) => index == rowIndex).FirstOrDefault();
                    if (xRow == null)
                    {
                        return value;
                    }

                    var xCell = xRow.Descendants("td").Where((o, index) => index == colIndex).FirstOrDefault();
                    if (xCell == null)
                    {
                        return value;
                    }

                    var attribute = xCell.Attribute("style");
                    if (attribute == null || String.IsNullOrEmpty(attribute.Value))
                        return value;

                    // With style "font-size: 16px; color:#ff0000" and styleName "color", the piece
                    // " color:#ff0000" matches after trimming and lower-casing and gives
                    // "#ff0000".
                    var styles = attribute.Value.Split(';');
                    for (var i = 0; i < styles.Length; i++)
                    {
                        var subStyles = styles[i].Split(':');
                        if (subStyles.Length > 1 && subStyles[0].Trim().ToLower() == styleName.Trim().ToLower())
                        {
                            // The value keeps its spaces (" 16px" in the example above), so
                            // callers trim it. The loop does not stop, so a later declaration of
                            // the same name wins, and text after a second ':' is dropped.
                            value = subStyles[1];
                        }
                    }

                }
            }
            catch
            {
            }

            return value;
        }

        // 获取一个单元格的文字大小
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static double GetCellFontSize(String programContent, int rowIndex, int colIndex)
        {
            var value = _DEFAULT_FONT_SIZE;
            // The cell's own font-size is used first; the table's style is read only when the cell
            // gives none.
            var fontSize = GetCellStyle(programContent, rowIndex, colIndex, "font-size");
            if (String.IsNullOrEmpty(fontSize))
            {
                fontSize = GetTableStyle(programContent, "font-size");
            }

            // " 16px" trims and loses "px" to become 16. An empty string, "1.2em" or any other
            // unparsable text falls back to 14. Parsing follows the current culture.
            if (!double.TryParse(fontSize.Trim().Replace("px", ""), out value))
                value = _DEFAULT_FONT_SIZE;
            return value;
        }

        // 获取一个单元格的背景颜色
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static SolidColorBrush GetCellBackground(String programContent, int rowIndex, int colIndex)
        {
            try
            {
                var colorStr = GetCellStyle(programContent, rowIndex, colIndex, "background-color");
                if (String.IsNullOrEmpty(colorStr))
                {
                    colorStr = GetTableStyle(programContent, "background-color");
                }

                // With no value at cell or table level the background is "transparent", which
                // FromHtml reads as a colour with alpha 0.
                if (String.IsNullOrEmpty(colorStr))
                {
                    colorStr = _DEFAULT_BACKGROUND_COLOR;
                }

                System.Drawing.Color color = ColorTranslator.FromHtml(colorStr);
                // The System.Drawing colour is copied channel by channel, alpha included, into a
                // WPF colour.
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
            catch (Exception ex)
            {
                // An unrecognised colour string makes FromHtml throw; it is logged and the
                // transparent default brush is returned.
                LogManger.log.Error(ex);

                System.Drawing.Color color = ColorTranslator.FromHtml(_DEFAULT_BACKGROUND_COLOR);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        // 获取一个单元格的边框颜色
        // programContent：表格的Xml格式的html源码
        public static SolidColorBrush GetCellBorder(String programContent)
        {
            try
            {
                // Border colour comes only from the table's bordercolor attribute, so every cell
                // gets the same brush. "transparent" counts as unset and becomes black.
                var colorStr = GetTableAttribute(programContent, "bordercolor");
                if (String.IsNullOrEmpty(colorStr) || colorStr.Trim().ToLower() == "transparent")
                {
                    colorStr = _DEFAULT_BORDER_COLOR;
                }

                System.Drawing.Color color = ColorTranslator.FromHtml(colorStr);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and a brush built from the transparent
                // background default is returned.
                LogManger.log.Error(ex);

                System.Drawing.Color color = ColorTranslator.FromHtml(_DEFAULT_BACKGROUND_COLOR);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        // 获取一个单元格的边框粗细
        // programContent：表格的Xml格式的html源码
        public static double GetCellBorderWeight(String programContent)
        {
            var borderWeight = _DEFAULT_BORDER_WEIGHT;
            // Weight comes only from the table's border attribute: "2" or "2px" gives 2, "0" gives
            // 0, and an empty or unparsable value gives 1.
            var pBorderWeight = GetTableAttribute(programContent, "border");

            if (!double.TryParse(pBorderWeight.Trim().Replace("px", ""),out borderWeight))
                borderWeight = _DEFAULT_BORDER_WEIGHT;
            return borderWeight;
        }

        // 获取一个单元格的文字颜色
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static SolidColorBrush GetCellForeground(String programContent, int rowIndex, int colIndex)
        {
            try
            {
                var colorStr = GetCellStyle(programContent, rowIndex, colIndex, "color");
                // "transparent" counts as unset at the cell level, so the table's colour is tried
                // next, then black.
                if (String.IsNullOrEmpty(colorStr) || colorStr.Trim().ToLower() == "transparent")
                {
                    colorStr = GetTableStyle(programContent, "color");
                }

                if (String.IsNullOrEmpty(colorStr) || colorStr.Trim().ToLower() == "transparent")
                {
                    colorStr = _DEFAULT_FOREGROUND_COLOR;
                }

                System.Drawing.Color color = ColorTranslator.FromHtml(colorStr);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);

                // Failures are logged and a brush from the black foreground default is
                // returned.
                System.Drawing.Color color = ColorTranslator.FromHtml(_DEFAULT_FOREGROUND_COLOR);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        // 获取一个单元格的文件水平对齐方式
        public static ETextAlign GetCellTextAlign(String programContent,int rowIndex, int colIndex)
        {
           // Falls back to the table's text-align only when the cell has none.
           var alignStr = GetCellStyle(programContent, rowIndex, colIndex, "text-align");
            if (String.IsNullOrEmpty(alignStr))
            {
                alignStr = GetTableStyle(programContent, "text-align");
            }

            // The value is trimmed and lower-cased before comparing, so " Left" still matches.
            if (alignStr.Trim().ToLower() == "left")
                return ETextAlign.Left;
            if (alignStr.Trim().ToLower() == "right")
                return ETextAlign.Right;

            return ETextAlign.Center;
        }

        // 是否斜体
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static bool IsItalic(String programContent, int rowIndex, int colIndex)
        {
            var fontStyle = GetCellStyle(programContent, rowIndex, colIndex, "font-style");
            if (String.IsNullOrEmpty(fontStyle))
            {
                fontStyle = GetTableStyle(programContent, "font-style");
            }

            // Only the exact keyword italic counts; "oblique" or any other value gives false.
            if (fontStyle.Trim().ToLower() == "italic")
                return true;

            return false;
        }

        // 是否加粗
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static bool IsBold(String programContent, int rowIndex, int colIndex)
        {
            var fontWeight = GetCellStyle(programContent, rowIndex, colIndex, "font-weight");
            if (String.IsNullOrEmpty(fontWeight))
            {
                fontWeight = GetTableStyle(programContent, "font-weight");
            }

            // Only the keyword bold counts; any other value, numeric weights such as 700 included,
            // gives false.
            if (fontWeight.Trim().ToLower() == "bold")
                return true;

            return false;
        }

        // 是否有下划线
        // programContent：表格的Xml格式的html源码
        // rowIndex：行序号
        // colIndex：列序号
        public static bool IsUnderline(String programContent, int rowIndex, int colIndex)
        {
            var textDecoration = GetCellStyle(programContent, rowIndex, colIndex, "text-decoration");
            if (String.IsNullOrEmpty(textDecoration))
            {
                textDecoration= GetTableStyle(programContent, "text-decoration");
            }

            // The whole value must be underline, so a combined value such as "underline overline"
            // gives false.
            if (textDecoration.Trim().ToLower() == "underline")
                return true;

            return false;
        }

        // 获取表格的样式
        // programContent：表格的Xml格式的html源码
        // styleName：样式名
        public static String GetTableStyle(String programContent, String styleName)
        {
            var value = "";

            try
            {
                if (!string.IsNullOrEmpty(programContent))
                {
                    //去掉<br />
                    var root = XDocument.Parse(programContent.Replace("<br />", ""));

                    // Only the first table in document order is read, even when the markup holds
                    // nested or further tables.
                    var xTable = root.Descendants("table").Where((o, index) => index == 0).FirstOrDefault();
                    if (xTable == null)
                    {
                        return value;
                    }

                    var attribute = xTable.Attribute("style");
                    if (attribute == null || String.IsNullOrEmpty(attribute.Value))
                        return value;

                    var styles = attribute.Value.Split(';');
                    for (var i = 0; i < styles.Length; i++)
                    {
                        var subStyles = styles[i].Split(':');
                        // Matching works as in GetCellStyle: case-insensitive name, untrimmed
                        // value, and the last match wins.
                        if (subStyles.Length > 1 && subStyles[0].Trim().ToLower() == styleName.Trim().ToLower())
                        {
                            value = subStyles[1];
                        }
                    }
                }
            }
            catch
            {
            }

            return value;
        }

        // 获取一个表格的属性值
        // programContent：表格的Xml格式的html源码
        // attributeName：属性名
        public static String GetTableAttribute(String programContent, String attributeName)
        {
            var value = "";

            try
            {
                if (!string.IsNullOrEmpty(programContent))
                {
                    //去掉<br />
                    var root = XDocument.Parse(programContent.Replace("<br />", ""));

                    var xTable = root.Descendants("table").Where((o, index) => index == 0).FirstOrDefault();
                    if (xTable == null)
                    {
                        return value;
                    }

                    // Used for the table-wide border and bordercolor values; an empty attribute
                    // counts as missing.
                    var attribute = xTable.Attribute(attributeName);
                    if (attribute == null || String.IsNullOrEmpty(attribute.Value))
                        return value;

                    return attribute.Value;
                }
            }
            catch
            {
            }

            return value;
        }  
    }

    #endregion
}
