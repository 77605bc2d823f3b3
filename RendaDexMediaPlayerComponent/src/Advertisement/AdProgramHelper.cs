/*
 * Chooses which ad from a list should play now. GetSuitable keeps the eligible ads and folds them
 * pairwise through Compare, returning null when none is eligible. An ad is eligible inside its
 * date range; timed ads must also fall inside a daily window of Length seconds from BeginTime.
 * Timed ads beat untimed ones. Among timed ads, the higher Priority wins, then the later or equal
 * CheckTime. Among untimed ads, fewer plays win, then the higher Priority, then the later
 * CheckTime.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RendaDex.Media.Model.AdData;

namespace RendaDex.Media.PlayerComponent.Advertisement
{
    public class AdProgramHelper
    {
        #region 在数组中查找合适的广告优先级关系：计划广告>次数不等广告(依计算符合广告）>次数相同广告(依发布时间)

        /// <summary>
        /// One static lock shared by all callers, so selections never run in parallel.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// 查找合适的广告
        /// </summary>
        /// <param name="adModels">广告列表</param>
        /// <returns></returns>
        public static AdSendModel GetSuitable(List<AdSendModel> adModels)
        {
            // Ties keep the earlier ad. Example: untimed ads with counts 2, 0, 0 and equal
            // priority: the second beats the first on count, then the second and third are decided
            // by CheckTime.
            lock (lockObj)
            {
                AdSendModel result = null;
                foreach (AdSendModel adModel in adModels)
                {
                    if (IsEnable(adModel))
                    {
                        if (result == null)
                        {
                            result = adModel;
                        }
                        else
                        {
                            result = Compare(result, adModel);
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 计划广告与非计划广告进行比较
        /// </summary>
        /// <param name="modelA"></param>
        /// <param name="modelB"></param>
        /// <returns></returns>
        private static AdSendModel Compare(AdSendModel modelA, AdSendModel modelB)
        {
            // Example: timed A against untimed B returns A; untimed A against timed B returns B,
            // whatever the counts.
            if (modelA.IsTiming)//modelA为计划
            {
                //进行计划广告之间的对比
                if (modelB.IsTiming)//modelB为计划
                {
                    return CompareTiming(modelA, modelB);
                }
                return modelA;
            }
            else//modelA不为计划
            {
                //如果modelB为计划替换modelA
                if (modelB.IsTiming)
                {
                    return modelB;
                }
                //进行非计划广告之间的对比
                return CompareNotTiming(modelA, modelB);
            }

        }
        private static AdSendModel CompareTiming(AdSendModel modelA, AdSendModel modelB)
        {
            // A positive difference means A has the higher priority and wins; at equal priority,
            // the later or equal CheckTime wins, so ties favour A.
            int priorityResult = modelA.Priority - modelB.Priority; //带正负号的值
            if (priorityResult == 0)
            {
                if (modelA.CheckTime >= modelB.CheckTime)
                {
                    return modelA;
                }
                else
                {
                    return modelB;
                }


            }
            else if (priorityResult > 0)
            {
                return modelA;
            }
            else
            {
                return modelB;
            }

        }
        private static AdSendModel CompareNotTiming(AdSendModel modelA, AdSendModel modelB)
        {
 

            // A positive difference means A was played more, so B wins. Example: A with 3 plays
            // and B with 1 gives 2, so B is returned.
            long timesResult = modelA.GetTimes() - modelB.GetTimes();
   
            if (timesResult == 0)
            {
                int priorityResult = modelA.Priority - modelB.Priority;
                if (priorityResult == 0)
                {
                    if (DateTime.Compare(modelA.CheckTime, modelB.CheckTime) >= 0)
                    {
                        return modelA;
                    }
                    else
                    {
                        return modelB;
                    }
                }
                else if (priorityResult > 0)
                {
                    return modelA;
                }
                else
                {
                    return modelB;
                }
            }
            else if (timesResult > 0)
            {
                return modelB;
 
            }
            else
            {
                return modelA;
            }
        }
        /// <summary>
        /// 判断当前时间是否在广告播放时间段中
        /// </summary>
        /// <param name="AdModel"></param>
        /// <returns></returns>
        private static Boolean CompareTime(AdSendModel AdModel)
        {
            Boolean bResult = false;
            TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
            // Compares times as seconds of the day. Example: a BeginTime of 08:00:00 gives 28800,
            // and a Length of 600 makes the window end at 29400. So 08:05:00 (29100) is inside,
            // both ends included. Windows do not wrap past midnight: a start of 23:59:00 with a
            // Length of 120 matches only until 23:59:59.
            long nowSeconds = timeOfDay.Hours * 3600 + timeOfDay.Minutes * 60 + timeOfDay.Seconds;
            long beginSeconds = (long)AdModel.BeginTime.Hour * 3600 + (long)AdModel.BeginTime.Minute * 60 + (long)AdModel.BeginTime.Second;
            long endSeconds = beginSeconds + AdModel.Length;
            if (nowSeconds >= beginSeconds && nowSeconds <= endSeconds)
            {
                bResult = true;
            }
            return bResult;
        }
        private static Boolean IsEnable(AdSendModel AdModel)
        {
            Boolean bResult = false;
            DateTime time = DateTime.Now;
            if (AdModel.IsTiming)
            {
                // Both date bounds are strict, so an ad is not eligible at exactly its BeginDate
                // or EndDate.
                if (AdModel.BeginDate < time && AdModel.EndDate > time && CompareTime(AdModel))
                {
                    bResult = true;
                }
                else
                {
                    return false;
                }
            }
            else//不判断时间段
            {
                //判断广告是否在播放时间内
                if (time > AdModel.BeginDate && time < AdModel.EndDate)
                {
                    bResult = true;
                }
            }
            return bResult;
        }
        #endregion
    }
}
