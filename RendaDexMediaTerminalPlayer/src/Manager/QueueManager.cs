/*
 * Relays queue lists to subscribed listeners through one shared pool; subscribing, unsubscribing
 * and publishing all take lockList, so they never overlap.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public static class QueueManager
    {
        private static DataPool<List<QueueModel>> queueListeners = new DataPool<List<QueueModel>>();

        private static readonly object lockList = new object();
        public static bool RequestListener(IonFinishListener<List<QueueModel>> listener)
        {
            bool result = false;
            lock (lockList)
            {
                queueListeners.Addlistener(listener);
                result = true;
            }
            return result;
        }

        public static bool RemoveListener(IonFinishListener<List<QueueModel>> listener)
        {
            bool result = false;
            lock (lockList)
            {
                queueListeners.Removelistener(listener);
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Each call sends Update then Finish to the pool; RequestListener does not hand back an
        /// earlier list, so only this call reaches a listener added before it.
        /// </summary>
        public static void ResponceSource(List<QueueModel> data)
        {
            lock (lockList)
            {
                queueListeners.Update(data);
                queueListeners.Finish();
            }
        }
    }
}
