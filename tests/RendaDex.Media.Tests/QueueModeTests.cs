extern alias component;

using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using component::QueueMode;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class QueueModeTests
    {
        // The "custom" player wraps a block's runs in a TextBlock and loads it as XAML.
        private static XElement TextBlock(string runs) => XElement.Parse("<TextBlock>" + runs + "</TextBlock>");

        // The text of each Run, and "|" for each LineBreak.
        private static string[] Texts(XElement textBlock) =>
            textBlock.Elements().Select(e => e.Name == "Run" ? (string)e.Attribute("Text") : "|").ToArray();

        private static Queue_properties ReadBack(Queue_properties saved)
        {
            string path = Path.GetTempFileName();
            try
            {
                saved.SaveToPath(path);
                var read = new Queue_properties();
                read.ParsePath(path);
                return read;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Custom_queue_mode_reads_its_call_layout_file_and_shows_a_parsed_call()
        {
            Queue_properties layout = ReadBack(new Call_properties());
            Assert.True(layout.IsCall);

            // Prepare shows the Free layout before any call arrives.
            Assert.Equal(new[] { "你好！", "|", "欢迎您的光临！" }, Texts(TextBlock(layout.Free.ToRunForWPF_nowait("", "", ""))));

            // A datagram is padded with NULs up to the 1024-byte buffer.
            ZXData call = ZXData.tryParse_call("X,1,03,a012,W,综合业务,Y\0\0\0\0");
            Assert.Equal(zx_State.W, call.State);
            string runs = layout.Call.ToRunForWPF_nowait(SecurityElement.Escape(call.TickNum), SecurityElement.Escape(call.WinNum), SecurityElement.Escape(call.AliasName));

            XElement shown = TextBlock(runs);
            Assert.Equal(new[] { "请", "A012", "号", "|", "到", "03", "号窗口办理业务" }, Texts(shown));
            XElement window = shown.Elements("Run").ElementAt(4);
            Assert.Equal("#ffffff", (string)window.Attribute("Foreground"));
            Assert.Equal("55", (string)window.Attribute("FontSize"));
        }

        [Fact]
        public void Queuewait_mode_reads_its_wait_layout_file_and_lays_out_a_waiting_list_in_rows()
        {
            Queue_properties layout = ReadBack(new Wait_properties());
            Assert.False(layout.IsCall);
            Assert.Equal(Format_Type.Wait, layout.Wait.FType);

            // Two rows: the widest row sets the column count, and a line break follows each full row.
            ZXData wait = ZXData.tryParse_wait("wd,A001&nbspA002&nbspA003&brA004,we");
            Assert.Equal(zx_State.None, wait.State);
            Assert.Equal(3, wait.MaxCol);
            Assert.Equal(new[] { "A001 ", "A002 ", "A003 ", "|", "A004 " }, Texts(TextBlock(layout.Wait.ToRunForWPF_wait(wait.MaxCol, wait.WaittingItems))));

            // One row never breaks.
            wait = ZXData.tryParse_wait("WD,A001&nbspA002,WE");
            Assert.Equal(new[] { "A001 ", "A002 " }, Texts(TextBlock(layout.Wait.ToRunForWPF_wait(wait.MaxCol, wait.WaittingItems))));
        }

        // ZXThread tries both parsers on every datagram, so the call parser must refuse a waiting list.
        [Theory]
        [InlineData("X,1,03,a012,x,S,综合业务,Y", "1,03,A012,综合业务,S")]
        [InlineData("X,1,03,a012,Q,综合业务,Y", null)]
        [InlineData("wd,A001&nbspA002,we", null)]
        public void A_call_message_has_seven_or_eight_parts_and_a_known_state(string msg, string parsed)
        {
            Assert.Equal(parsed, ZXData.tryParse_call(msg)?.ToString());
        }

        [Fact]
        public void Queuesynthesize_centres_each_field_of_a_call_in_its_width_and_blinks_it_in_the_blink_colour()
        {
            var props = new Zonghe_properties();
            props.ParseJson("{\"MaxCallShowCount\":5,\"BlinkCount\":3,\"BlinkInterval\":500,\"BlinkColor\":\"#ff0000\"," +
                "\"NamePlaceholderLength\":1,\"TicketPlaceholderLength\":3,\"WindowPlaceholderLength\":2,\"WinNamePlaceholderLength\":3," +
                "\"Synthesize\":{\"Lines\":[{\"FontName\":\"黑体\",\"FontStyle\":\"Bold\",\"FontSize\":\"40\",\"FontColor\":\"#ffffff\"," +
                "\"Text\":\"[{name}][{ticket}][{window}][{winName}]\",\"Align\":\"Center\",\"HasLineBreak\":false}]}}");

            ZXData call = ZXData.tryParse_call("X,1,5,a012,W,综合,Y");
            string line = props.Synthesize.ToRunForWPF_nowaitZonghe(SecurityElement.Escape(call.kindNum), SecurityElement.Escape(call.TickNum),
                SecurityElement.Escape(call.WinNum), SecurityElement.Escape(call.AliasName),
                props.NamePlaceholderLength, props.TicketPlaceholderLength, props.WindowPlaceholderLength, props.WinNamePlaceholderLength);
            // A character outside 0x00-0xFF is two wide; an odd remainder puts the extra space on the right, one lone space goes left.
            XElement run = TextBlock(line).Element("Run");
            Assert.Equal("[ 1][ A012 ][ 5  ][ 综合 ]", (string)run.Attribute("Text"));
            Assert.Equal("#ffffff", (string)run.Attribute("Foreground"));

            // The blink thread reads the fields back from the call's text form.
            string[] fields = call.ToString().Split(',');
            string blink = props.Synthesize.ToRunForWPF_nowaitChangeColor(fields[0], fields[2], fields[1], props.BlinkColor, fields[3],
                props.NamePlaceholderLength, props.TicketPlaceholderLength, props.WindowPlaceholderLength, props.WinNamePlaceholderLength);
            run = TextBlock(blink).Element("Run");
            Assert.Equal("[ 1][ A012 ][ 5  ][ 综合 ]", (string)run.Attribute("Text"));
            Assert.Equal("#ff0000", (string)run.Attribute("Foreground"));

            // Without a width a field stays as it is; a call without a name leaves {name} empty.
            line = props.Synthesize.ToRunForWPF_nowaitZonghe("", "A012", "5", "综合", 0, 0, 0, 0);
            Assert.Equal("[][A012][5][综合]", (string)TextBlock(line).Element("Run").Attribute("Text"));
        }

        [Fact]
        public void A_call_without_a_window_name_leaves_its_width_blank()
        {
            var props = new Zonghe_properties();
            props.ParseJson("{\"Synthesize\":{\"Lines\":[{\"Text\":\"[{ticket}][{winName}]\"}]}}");
            string line = props.Synthesize.ToRunForWPF_nowaitZonghe("", "A012", "5", "", 0, 0, 0, 2);
            Assert.Equal("[A012][    ]", (string)TextBlock(line).Element("Run").Attribute("Text"));
        }
    }
}
