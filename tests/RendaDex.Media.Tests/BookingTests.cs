/*
 * Checks how a Booking is read from a meeting reply: a start time sent as /Date(ms)/ must come
 * back as local time, and an end time written without a zone must keep its clock reading
 * unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.SecondaryDB;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class BookingTests
    {
        [Fact]
        public void A_booking_time_sent_as_Date_ms_is_read_as_local_time_and_a_time_without_zone_is_kept()
        {
            // As the meeting players read a reply: parsed whole, then each "second" entry turned back into text.
            var reply = (JObject)JsonConvert.DeserializeObject(
                "{\"second\":[{\"StartTime\":\"\\/Date(1700000000000)\\/\",\"EndTime\":\"2023-11-15 06:13:20\"}]}");
            Booking booking = JsonConvert.DeserializeObject<Booking>(reply["second"][0].ToString());

            // The expected value is built separately: the milliseconds are added to the Unix epoch
            // in UTC and then converted to the machine's zone, so the test holds in any time zone.
            DateTime local = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(1700000000000).ToLocalTime();
            Assert.Equal(local.ToString("yyyy-MM-dd HH:mm:ss"), booking.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(DateTimeKind.Local, booking.StartTime.Kind);
            Assert.Equal("2023-11-15 06:13:20", booking.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
