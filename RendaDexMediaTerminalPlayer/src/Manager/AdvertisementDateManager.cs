/*
 * Keeps one data pool of advertisement lists per id in static state guarded by lockList.
 * RequestAdList subscribes listeners, and SynchronizeAdList merges lists fetched from the Adapter
 * into the pools. A background thread from Start reports every 30 seconds which ids still have
 * listeners. Adapter must be set for the merge; the report is skipped while it is null.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.AdData;
using System.Windows;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public class AdvertisementDateManager
    {
        /// <summary>
        /// Null until Start and reset by Stop, so a Start after Stop builds a new thread.
        /// </summary>
        private static Thread thupdate;

        private static Dictionary<string, DataPool<AdListSendModel>> advertisementlists = new Dictionary<string, DataPool<AdListSendModel>>();
        private static object lockList = new object();
        public static Adapter Adapter
        {
            get;
            set;
        }
        public static void Start()
        {
            if (thupdate == null)
                thupdate = new Thread(new ParameterizedThreadStart(Update_Tick));
            // A second Start while the loop is running does nothing.
            if (thupdate.IsAlive || ThreadState.Running == thupdate.ThreadState)
                return;
            thupdate.IsBackground = true;
            thupdate.Start();
        }
        public static void Stop()
        {
            try
            {
                if (thupdate == null)
                    return;
                thupdate.Abort();
                return;
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
            finally
            {
                thupdate = null;
            }
        }
        /// <summary>
        /// A first request only creates the pool, so the listener waits for the next
        /// SynchronizeAdList. A repeat request for the id also calls OnFinished at once with
        /// GetData's value, on the caller's thread while lockList is held.
        /// </summary>
        public static bool RequestAdList(string advertisementId, IonFinishListener<AdListSendModel> listener)
        {
            bool isSuccess = false;
            lock (lockList)
            {
                if (!advertisementlists.ContainsKey(advertisementId))
                {
                    advertisementlists.Add(advertisementId, new DataPool<AdListSendModel>());
                    advertisementlists[advertisementId].Addlistener(listener);
                }
                else
                {
                    advertisementlists[advertisementId].Addlistener(listener);
                    listener.OnFinished(advertisementlists[advertisementId].GetData());
                }
                isSuccess = true;
            }
            return isSuccess;
        }


        public static bool RemoveListener(string id, IonFinishListener<AdListSendModel> listener)
        {
            if (advertisementlists.ContainsKey(id))
            {
                advertisementlists[id].Removelistener(listener);
            }
            return true;
        }

        /// <summary>
        /// Fetches all lists with request code 4013 and merges them while holding lockList, so
        /// subscriptions and the id report wait until the whole merge ends.
        /// </summary>
        public static void SynchronizeAdList()
        {
            lock (lockList)
            {
                List<AdListSendModel> lists = Adapter.GetRequestData<List<AdListSendModel>>(4013, null);
                foreach (AdListSendModel list in lists)
                {
                    // Entries without an id cannot be keyed and are skipped.
                    if (list == null || string.IsNullOrWhiteSpace(list.Id))
                        continue;
                    DataPool<AdListSendModel> pool;
                    if (advertisementlists.ContainsKey(list.Id))
                    {
                        pool = advertisementlists[list.Id];
                    }
                    else
                    {
                        pool = new DataPool<AdListSendModel>();
                        advertisementlists.Add(list.Id, pool);
                    }
                    AdListSendModel currentList = pool.GetData();
                    // The freshness test applies only when the pool already holds a list with
                    // Items; otherwise the incoming list is always applied.
                    if (currentList != null && currentList.Items != null)
                    {
                        if (list.Items == null || currentList == null)
                            continue;
                        // Only a strictly newer UpdateTime wins: a held list at T and an incoming
                        // one at T+5 s give 5, so it is applied; an incoming one at T gives 0 and
                        // is skipped.
                        if ((list.UpdateTime - currentList.UpdateTime).TotalSeconds <= 0)
                            continue;
                    }
                    pool.Update(list);
                    pool.Finish();
                }
            }
        }
        public static void SendLoadError(string adId)
        {
            if (advertisementlists.ContainsKey(adId))
            {
                advertisementlists[adId].Error();
            }
        }
        /// <summary>
        /// Each pass collects, under lockList, the ids whose pools have at least one listener and
        /// passes them to Adapter.RegisterAdIds outside the lock; exceptions are swallowed so the
        /// loop keeps going.
        /// </summary>
        private static void Update_Tick(object obj)
        {
            List<string> ids = new List<string>();
            while (true)
            {
                try
                {
                    ids.Clear();
                    lock (lockList)
                    {
                        foreach (var pair in advertisementlists)
                        {
                            if (pair.Value.Getlistenersize() > 0)
                            {
                                ids.Add(pair.Key);
                            }
                        }
                    }
                    if (Adapter != null)
                        Adapter.RegisterAdIds(ids);
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {
                }
                Thread.Sleep(30000);
            }
        }
    }
}
