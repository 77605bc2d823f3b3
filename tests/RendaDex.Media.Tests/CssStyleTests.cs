/*
 * Checks the CSS-to-XAML translation used by the through-screen tables. ControlStyleFromCss turns
 * a table style into ListView attributes, and WpfStylesFromCss turns cell styles into
 * WpfStyleValues, keeping only the properties it maps. Each parse replaces the previous result, a
 * later repeat of a property wins, and a blank style is refused.
 */
extern alias component;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using component::RendaDex.Media.PlayerComponent.Component.ThroughScreen;
using Xunit;

namespace RendaDex.Media.Tests
{
    // The waiting-list table (passthroughwindowwait) turns the CSS of its <table> and <td>s into XAML attributes.
    public class CssStyleTests
    {
        [Fact]
        public void The_table_style_becomes_the_attributes_of_the_list_view()
        {
            var css = new ControlStyleFromCss();
            Assert.True(css.ParseCssStyle("width:100%; background-color:#000000;color:#ffffff;font-size:30px;text-align:center;bordercolor:#ff0000;"));

            // ThroughScreenList puts the text into a ListView element; text-align and width have no ListView counterpart.
            XElement listView = XElement.Parse(string.Format("<ListView {0}/>", css.ToXamlString()));
            Assert.Equal("#000000", (string)listView.Attribute("Background"));
            Assert.Equal("#ffffff", (string)listView.Attribute("Foreground"));
            Assert.Equal("30px", (string)listView.Attribute("FontSize"));
            Assert.Equal("#ff0000", (string)listView.Attribute("BorderBrush"));
            Assert.Null(listView.Attribute("TextAlignment"));
            // Of the six CSS properties only four survive: background-color, color, font-size and
            // bordercolor become Background, Foreground, FontSize and BorderBrush. Font-size keeps
            // its px unit.
            Assert.Equal(4, listView.Attributes().Count());
        }

        [Fact]
        public void Each_cell_style_replaces_the_previous_one_and_keeps_its_alignment()
        {
            // One parser serves every header cell in turn.
            var css = new WpfStylesFromCss();
            css.ParseCssStyle("text-align:left;font-weight:bold;color:red");
            css.ParseCssStyle(" text-align : right ; font-style:italic; background-image:url(http://host/a.png)");

            // Nothing from the first parse remains. The spaces around names and values are
            // trimmed, and background-image does not appear in the result.
            Assert.Equal(new Dictionary<string, string> { { "TextAlignment", "right" }, { "FontStyle", "italic" } }, css.WpfStyleValues);
        }

        [Fact]
        public void A_blank_style_is_refused_and_a_repeated_property_takes_its_last_value()
        {
            // A whitespace-only style throws ArgumentNullException instead of returning false.
            Assert.Throws<ArgumentNullException>(() => new WpfStylesFromCss().ParseCssStyle(" "));
            var css = new ControlStyleFromCss();
            Assert.True(css.ParseCssStyle("color:red;color:blue"));
            // With color given twice, the later value blue replaces red under Foreground.
            Assert.Equal("blue", css.WpfStyleValues["Foreground"]);
        }
    }
}
