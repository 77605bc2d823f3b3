extern alias component;

using Xunit;
using ZoneTimeUtil = component::RendaDex.Media.PlayerComponent.Clock.ZoneTimeUtil;

namespace RendaDex.Media.Tests
{
    public class ZoneTimeTests
    {
        [Fact]
        public void The_world_clock_names_the_city_of_its_zone_and_none_for_a_half_hour_zone()
        {
            // ClockItemFactory passes the element's "zone" to both lookups.
            Assert.Equal("北京/中国", ZoneTimeUtil.getAreabyGMTCH("GMT+08:00"));
            Assert.Equal("Beijing/China", ZoneTimeUtil.getAreabyGMTEN("GMT+08:00"));

            // Only whole hours have a city; the clock then shows the time without one.
            Assert.Equal("", ZoneTimeUtil.getAreabyGMTCH("GMT+05:30"));
            Assert.Equal("", ZoneTimeUtil.getAreabyGMTEN("GMT+05:30"));
        }
    }
}
