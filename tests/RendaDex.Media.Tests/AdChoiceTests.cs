extern alias component;

using System;
using System.Collections.Generic;
using RendaDex.Media.Model.AdData;
using Xunit;
using AdProgramHelper = component::RendaDex.Media.PlayerComponent.Advertisement.AdProgramHelper;

namespace RendaDex.Media.Tests
{
    public class AdChoiceTests
    {
        // An ad that runs from yesterday to tomorrow, as the ad list hands it to AdElementPlayer.
        private static AdSendModel Ad(string id, int priority, int checkedDaysAgo = 1)
        {
            DateTime now = DateTime.Now;
            return new AdSendModel
            {
                Id = id,
                Path = id + ".jpg",
                Type = "picture",
                Length = 10,
                Priority = priority,
                CheckTime = now.AddDays(-checkedDaysAgo),
                BeginDate = now.AddDays(-1),
                EndDate = now.AddDays(1),
            };
        }

        // A timed ad whose daily slot holds the present moment (from midnight to ten minutes from
        // now), or lies twelve hours away from it.
        private static AdSendModel Timed(string id, int priority, bool inSlot, int checkedDaysAgo = 1)
        {
            AdSendModel ad = Ad(id, priority, checkedDaysAgo);
            ad.IsTiming = true;
            DateTime now = DateTime.Now;
            ad.BeginTime = inSlot ? now.Date : now.AddHours(12);
            ad.Length = inSlot ? (int)now.TimeOfDay.TotalSeconds + 600 : 60;
            return ad;
        }

        [Fact]
        public void The_player_rotates_plain_ads_least_played_first_then_by_priority_then_latest_approved()
        {
            var list = new List<AdSendModel> { Ad("a", 2), Ad("b", 1, checkedDaysAgo: 3), Ad("c", 1, checkedDaysAgo: 2) };
            var played = new List<string>();
            for (int i = 0; i < 5; i++)
            {
                // AdElementPlayer's task: choose, play, count the play.
                AdSendModel ad = AdProgramHelper.GetSuitable(list);
                played.Add(ad.Id);
                ad.AddTimes();
            }
            Assert.Equal(new[] { "a", "c", "b", "a", "c" }, played);
        }

        [Fact]
        public void A_timed_ad_in_its_slot_wins_and_ads_outside_their_dates_or_slot_are_never_chosen()
        {
            AdSendModel plain = Ad("plain", 9);
            var list = new List<AdSendModel> { plain, Timed("low", 1, true), Timed("high", 2, true), Timed("away", 5, false) };
            Assert.Equal("high", AdProgramHelper.GetSuitable(list).Id);

            // Equal priority: the later approved timed ad, whatever the play counts.
            list = new List<AdSendModel> { Timed("older", 1, true, checkedDaysAgo: 2), Timed("newer", 1, true), plain };
            list[1].AddTimes();
            Assert.Equal("newer", AdProgramHelper.GetSuitable(list).Id);

            // Out of its slot a timed ad doesn't count, so the plain ad plays.
            Assert.Same(plain, AdProgramHelper.GetSuitable(new List<AdSendModel> { Timed("away", 5, false), plain }));

            AdSendModel expired = Ad("expired", 9), future = Ad("future", 9), timedExpired = Timed("timedExpired", 9, true);
            expired.EndDate = DateTime.Now.AddMinutes(-1);
            future.BeginDate = DateTime.Now.AddMinutes(1);
            timedExpired.EndDate = DateTime.Now.AddMinutes(-1);
            AdSendModel current = Ad("current", 0);
            Assert.Same(current, AdProgramHelper.GetSuitable(new List<AdSendModel> { expired, future, timedExpired, current }));
            Assert.Null(AdProgramHelper.GetSuitable(new List<AdSendModel> { expired, future, Timed("away", 5, false) }));
        }
    }
}
