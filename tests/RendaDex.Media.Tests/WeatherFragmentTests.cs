/*
 * Tests two helpers of the weather component's FragmentFactory. fixTextSize falls back to size 1
 * when no font size fits the area, and createFragment draws a line item between the two points
 * held in its rectangle. The OneItem layout hands back the given item unchanged, so createFragment
 * draws exactly that one item on a 100x100 bitmap.
 */
extern alias component;

using System.Collections.Generic;
using System.Drawing;
using Xunit;
using DrawItem = component::RendaDex.Media.PlayerComponent.Weather.DrawItem;
using FragmentFactory = component::RendaDex.Media.PlayerComponent.Weather.Components.FragmentFactory;

namespace RendaDex.Media.Tests
{
    public class WeatherFragmentTests
    {
        /// <summary>
        /// A layout that ignores the width and height and returns just the item it was given.
        /// </summary>
        private class OneItem : FragmentFactory.IFragemntlayout<DrawItem>
        {
            public List<DrawItem> dolayout(DrawItem obj, int width, int height)
            {
                return new List<DrawItem> { obj };
            }
        }

        [Fact]
        public void Text_that_fits_at_no_size_gets_the_smallest_size_instead_of_failing()
        {
            // An area one pixel high: no font size fits it.
            Assert.Equal(1, FragmentFactory.fixTextSize(12, "12℃", 1, 100));
        }

        [Fact]
        public void A_line_item_is_drawn_from_its_start_to_its_end_coordinates()
        {
            // The rectangle holds x1, y1, x2, y2, as for the other items of a fragment.
            var line = new DrawItem { type = FragmentFactory.DRAWTYPE_LINE, size = 3, color = Color.Red, rect = new Rectangle(10, 50, 90, 50) };
            using (Bitmap bmp = FragmentFactory.createFragment(100, 100, line, new OneItem()))
            {
                // Both (50,50) and (85,50) lie on the 3-pixel-wide line along y=50 from x=10 to
                // x=90, so both must be exactly red.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(50, 50).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(85, 50).ToArgb());
            }
        }
    }
}
