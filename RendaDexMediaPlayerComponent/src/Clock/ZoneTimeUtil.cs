/*
 * Maps an offset label such as "GMT+08:00" to a representative place name in Chinese or English.
 * Two static dictionaries are filled once by the static constructor before any lookup runs. Each
 * lookup method reads its own table and never returns null. Keys must match exactly, including
 * sign and zero padding, so "GMT+8:00" finds nothing.
 */
using System.Collections.Generic;






namespace RendaDex.Media.PlayerComponent.Clock

{
    class ZoneTimeUtil

    {

        /// <summary>
        /// Chinese place names keyed by offset label; holds the same 24 keys as the English table.
        /// </summary>
        private static Dictionary<string, string> CHCitys = new Dictionary<string, string>();

        /// <summary>
        /// English place names keyed by the same labels as the Chinese table, so both languages
        /// cover the same offsets.
        /// </summary>
        private static Dictionary<string, string> ENCitys = new Dictionary<string, string>();

        /// <summary>
        /// Runs once, before the first lookup. Dictionary.Add throws on a duplicate key, so
        /// repeating a label here would fail type initialization, and every later call would throw
        /// TypeInitializationException.
        /// </summary>
        static ZoneTimeUtil()

        {

            //数据字典的初始化

            CHCitys.Add("GMT+12:00", "惠灵顿/新西兰");

            CHCitys.Add("GMT+11:00", "马加丹/俄罗斯");

            CHCitys.Add("GMT+10:00", "悉尼/澳大利亚");

            CHCitys.Add("GMT+09:00", "东京/日本");

            CHCitys.Add("GMT+08:00", "北京/中国");

            CHCitys.Add("GMT+07:00", "曼谷/泰国");

            CHCitys.Add("GMT+06:00", "新西伯利亚");

            CHCitys.Add("GMT+05:00", "新德里/印度");

            CHCitys.Add("GMT+04:00", "巴库/亚塞拜然");

            CHCitys.Add("GMT+03:00", "莫斯科/俄罗斯");

            CHCitys.Add("GMT+02:00", "开罗/埃及");

            CHCitys.Add("GMT+01:00", "罗马/意大利");

            CHCitys.Add("GMT-01:00", "亚述尔群岛");

            CHCitys.Add("GMT-02:00", "大西洋中部时间");

            CHCitys.Add("GMT-03:00", "巴西利亚/巴西");

            CHCitys.Add("GMT-04:00", "圣地亚哥/智利");

            CHCitys.Add("GMT-05:00", "纽约/美国");

            CHCitys.Add("GMT-06:00", "墨西哥城/墨西哥");

            CHCitys.Add("GMT-07:00", "丹佛/美国");

            CHCitys.Add("GMT-08:00", "洛杉矶/美国");

            CHCitys.Add("GMT-09:00", "安克雷奇/美国");

            CHCitys.Add("GMT-10:00", "檀香山/美国");

            CHCitys.Add("GMT-11:00", "阿皮亚/萨摩亚");

            CHCitys.Add("GMT-12:00", "国际日期变更线西");



            ENCitys.Add("GMT+12:00", "Wellington/New Zealand");



            ENCitys.Add("GMT+11:00", "Magadan/Russian");



            ENCitys.Add("GMT+10:00", "Sydney/Australia");



            ENCitys.Add("GMT+09:00", "Tokyo/Japan");



            ENCitys.Add("GMT+08:00", "Beijing/China");



            ENCitys.Add("GMT+07:00", "Bangkok/Thailand");



            ENCitys.Add("GMT+06:00", "Novosibirsk");



            ENCitys.Add("GMT+05:00", "New Delhi/India");



            ENCitys.Add("GMT+04:00", "Baku/Azerbaijan");



            ENCitys.Add("GMT+03:00", "Moscow/Russia");



            ENCitys.Add("GMT+02:00", "Cairo/Egypt");



            ENCitys.Add("GMT+01:00", "Rome/Italy");



            ENCitys.Add("GMT-01:00", "Azores/Portugal");



            ENCitys.Add("GMT-02:00", "The Atlantic central time");



            ENCitys.Add("GMT-03:00", "Brasilia/Brazil");



            ENCitys.Add("GMT-04:00", "Santiago/Chile");



            ENCitys.Add("GMT-05:00", "New York/US");



            ENCitys.Add("GMT-06:00", "Mexico City/Mexico");



            ENCitys.Add("GMT-07:00", "Denver/US");



            ENCitys.Add("GMT-08:00", "Los Angeles/US");



            ENCitys.Add("GMT-09:00", "Anchorage/US");



            ENCitys.Add("GMT-10:00", "Honolulu/US");



            ENCitys.Add("GMT-11:00", "Apia/Samoa");



            ENCitys.Add("GMT-12:00", "The international date line");

        }



        public static string getAreabyGMTCH(string gmt)

        {

            string city;

            // On a miss, TryGetValue sets city to null. A null gmt makes it throw
            // ArgumentNullException.
            CHCitys.TryGetValue(gmt, out city);

            // A miss becomes an empty string, so callers can show the result directly. For
            // example, "GMT+00:00" has no entry and returns "".
            if (null == city) { city = ""; }

            return city;

        }



        public static string getAreabyGMTEN(string gmt)

        {

            string city;

            // Same lookup as the Chinese method, but against the English table, with the same
            // empty-string result on a miss.
            ENCitys.TryGetValue(gmt, out city);

            if (null == city) { city = ""; }

            return city;

        }

    }

}
