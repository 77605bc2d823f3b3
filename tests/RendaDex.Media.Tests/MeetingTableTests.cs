/*
 * Checks MeetingTableHelper's readers of a booking table template, where each cell is addressed by
 * row and column index. The readers return a td's attributes and style values and derive its font
 * size, alignment, bold, italic, underline and border weight. Style lookups fall back from the
 * cell's own style to the table's and then to a built-in default, and the template is shaped so
 * that each level shows up in some cell.
 */
extern alias component;

using System.Linq;
using component::RendaDex.Media.PlayerComponent.Component.Meeting;
using Xunit;

namespace RendaDex.Media.Tests
{
    // Readers of the booking table template; the brush getters need WPF and are not run here.
    public class MeetingTableTests
    {
        // A "content" template as the meeting players get it (MeetingTableElement has removed the <br />s).
        private const string Template =
            "<table style=\"font-size:18px; color:#333333; text-align:right; font-style:italic\" border=\"2px\" bordercolor=\"#cccccc\">" +
            "<tr>" +
            "<td text=\"会议主题\" name=\"Subject\" style=\"width: 40%; height:20%; font-size: 24px; font-weight:bold; text-align:Left\"></td>" +
            "<td text=\"开始时间\" name=\"StartTime\" style=\"width:30%; text-decoration:underline\"></td>" +
            "<td text=\"结束时间\" name=\"endtime\" style=\"width:30%; text-align:justify\"></td>" +
            "</tr>" +
            "<tr><td style=\"height:10%\"></td><td style=\"font-style:normal\"></td><td></td></tr>" +
            "</table>";

        [Fact]
        public void The_header_row_gives_labels_booking_properties_and_column_widths_and_each_row_its_height()
        {
            Assert.Equal(new[] { "会议主题", "开始时间", "结束时间" }, Enumerable.Range(0, 3).Select(j => MeetingTableHelper.GetCellAttribute(Template, 0, j, "text")));
            // The name values come back as written; endtime is not normalised to match the other
            // property names.
            Assert.Equal(new[] { "Subject", "StartTime", "endtime" }, Enumerable.Range(0, 3).Select(j => MeetingTableHelper.GetCellAttribute(Template, 0, j, "name")));

            // The table element reads "NN%" from these after trimming.
            Assert.Equal(new[] { "40%", "30%", "30%" }, Enumerable.Range(0, 3).Select(j => MeetingTableHelper.GetCellStyle(Template, 0, j, "width").Trim()));
            // Row heights are read from the first cell of each row: 20% in the header row and 10%
            // in the second.
            Assert.Equal(new[] { "20%", "10%" }, Enumerable.Range(0, 2).Select(i => MeetingTableHelper.GetCellStyle(Template, i, 0, "height").Trim()));
        }

        [Fact]
        public void A_cell_takes_its_own_style_then_the_tables_then_the_default()
        {
            // The cell's own 24px gives 24. Row 1, column 1 sets no size and takes the table's 18.
            // A table with no font-size anywhere gives 14.
            Assert.Equal(24, MeetingTableHelper.GetCellFontSize(Template, 0, 0));
            Assert.Equal(18, MeetingTableHelper.GetCellFontSize(Template, 1, 1));
            Assert.Equal(14, MeetingTableHelper.GetCellFontSize("<table><tr><td/></tr></table>", 0, 0));

            // Left is matched regardless of case, column 1 inherits right from the table, and
            // column 2's justify comes back as Center.
            Assert.Equal(MeetingTableHelper.ETextAlign.Left, MeetingTableHelper.GetCellTextAlign(Template, 0, 0));
            Assert.Equal(MeetingTableHelper.ETextAlign.Right, MeetingTableHelper.GetCellTextAlign(Template, 0, 1));
            Assert.Equal(MeetingTableHelper.ETextAlign.Center, MeetingTableHelper.GetCellTextAlign(Template, 0, 2));

            // Bold and underline come only from the cell's own style. Italic comes from the table
            // for cell 0,0, but the second row's font-style:normal overrides it.
            Assert.True(MeetingTableHelper.IsBold(Template, 0, 0));
            Assert.False(MeetingTableHelper.IsBold(Template, 0, 1));
            Assert.True(MeetingTableHelper.IsItalic(Template, 0, 0));
            Assert.False(MeetingTableHelper.IsItalic(Template, 1, 1));
            Assert.True(MeetingTableHelper.IsUnderline(Template, 0, 1));
            Assert.False(MeetingTableHelper.IsUnderline(Template, 0, 0));

            // The border weight comes from the table's border attribute only.
            Assert.Equal(2, MeetingTableHelper.GetCellBorderWeight(Template));
            // With no border attribute the weight is 1, and border="2px" gives 2, so the px suffix
            // is dropped.
            Assert.Equal(1, MeetingTableHelper.GetCellBorderWeight("<table><tr><td/></tr></table>"));
        }
    }
}
