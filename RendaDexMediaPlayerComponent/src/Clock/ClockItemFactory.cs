/*
 * Builds a world-clock item for a zone string, with Chinese and English city names from
 * ZoneTimeUtil and an hour offset parsed from the same string. Every style value, "styleb" or any
 * other, produces a ClockStyleB.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Clock
{
    class ClockItemFactory
    {
        public static ClockItem CreateClockItem(string style, string gmt,int w,int h)
        {
            ClockItem item = null;
            string ch = ZoneTimeUtil.getAreabyGMTCH(gmt);
            string en = ZoneTimeUtil.getAreabyGMTEN(gmt);
            float fltGMT = ParseGMT(gmt);
            if (style.ToLower() == "styleb")
            {
                item = new ClockStyleB(w,h)
                {

                    ENCity =  en,
                    CHCity = ch,
                    GMT = fltGMT

                };
            }
            else
                item = new ClockStyleB(w, h)
                {

                    ENCity = en,
                    CHCity = ch,
                    GMT = fltGMT

                };

            return item;
        }

        /// <summary>
        /// Expects text such as "GMT+05:30". The hours between "gmt" and the colon keep their sign,
        /// and the minutes are added for "+" or subtracted for "-". "GMT+05:30" gives 5 + 0.5 =
        /// 5.5, and "GMT-03:30" gives -3 - 0.5 = -3.5. Without a sign after the first character the
        /// result is 0. A string with no colon makes Substring throw.
        /// </summary>
        private static float ParseGMT(string gmt)
        {
            float result = 0f;

            int index = gmt.ToLower().IndexOf("gmt");

            int colonIndex = gmt.IndexOf(":");

            int h = int.Parse(gmt.Substring(index + 3, colonIndex - (index + 3)));
            float m = int.Parse(gmt.Substring(colonIndex + 1)) / 60f;

            if (gmt.IndexOf("+") > 0)
            {
                result = h + m;
            }
            else if (gmt.IndexOf("-") > 0)
            {
                result = h - m;
            }
            return result;
        }
    }
}
