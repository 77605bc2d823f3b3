using System;
using System.IO;
using System.Linq;
using RendaDex.Media.Model.ProgramData;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class SampleProgramTests
    {
        [Fact]
        public void The_sample_program_reads_into_the_tree_the_engine_walks()
        {
            var root = ElementDataHelper.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "program.xml")));

            // The root container's absolute layout scales its children from this design size.
            Assert.Equal("container", root["type"]);
            Assert.Equal("absolute", root["layout"]);
            Assert.Equal(1920, double.Parse(root["width"]));
            Assert.Equal(1080, double.Parse(root["height"]));
            Assert.Equal(new[] { "statepanel", "worldclock", "text", "button" }, root.Elements.Select(e => e["type"]));
            Assert.All(root.Elements, e => Assert.All(new[] { "left", "top", "width", "height" }, k => Assert.NotNull(e[k])));

            var panel = root.Elements[0];
            Assert.Equal(new[] { "picture", "picture" }, panel.Elements.Select(e => e["type"]));
            Assert.Equal("images/2.jpg", panel.Elements[1].Items[0]["src"]);
            Assert.Equal("Welcome", root.Elements[2].Items[0]["content"]);

            // The button's click sends setState for a content id that one of the panel's states holds.
            var click = root.Elements[3].Events.Single(e => e["type"] == "click");
            var action = click.Actions.Single();
            Assert.Equal("setState", action["action"]);
            Assert.Contains(panel.Elements, e => e["id"] == action["contentId"]);
        }

        [Fact]
        public void The_xml_and_the_json_form_give_a_meeting_element_the_same_keys()
        {
            // The meeting and table players read their template from data["content"]; an XML
            // program carries it as the element's text, a JSON one as a key.
            var xml = ElementDataHelper.Parse("<element type=\"meetingcurrent\" refreshInterval=\"60\"><![CDATA[<table border=\"1\"/>]]></element>");
            var json = ElementDataHelper.Parse("{\"type\":\"meetingcurrent\",\"refreshInterval\":60,\"content\":\"<table border=\\\"1\\\"/>\"}");
            foreach (var data in new[] { xml, json })
            {
                Assert.Equal("<table border=\"1\"/>", data["content"]);
                Assert.Equal(data["content"], data.Content);
                Assert.Equal("60", data["refreshInterval"]);
                Assert.Null(data["pageInterval"]);
            }
        }
    }
}
