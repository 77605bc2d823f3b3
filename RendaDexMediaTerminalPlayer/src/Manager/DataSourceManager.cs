/*
 * Keeps one string pool per data-source name, created when the first listener subscribes and
 * guarded by lockList. New subscribers to a known source get GetData's value at once.
 * ResponceDataSource later pushes new text into that source's pool.
 */
using System.Collections.Generic;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public class DataSourceManager
    {

        private static Dictionary<string, DataPool<string>> dataSourceLists = new Dictionary<string, DataPool<string>>();

        private static readonly object lockList = new object();

        public static bool RequestSourceListener(string source, IonFinishListener<string> listener)
        {
            bool result = false;
            
            lock (lockList)
            {
                if (!dataSourceLists.ContainsKey(source))
                {
                    dataSourceLists.Add(source, new DataPool<string>());
                    dataSourceLists[source].Addlistener(listener);
                }
                else
                {
                    dataSourceLists[source].Addlistener(listener);
                    // Runs on the caller's thread inside the lock, with whatever GetData returns
                    // for the source.
                    listener.OnFinished(dataSourceLists[source].GetData());
                }
                result = true;
            }
            return result;
        }

        public static bool RemovePrintListener(string source, IonFinishListener<string> listener)
        {
            bool result = false;
            lock (lockList)
            {
                if (dataSourceLists.ContainsKey(source))
                {
                    // The pool stays in the map after its last listener leaves, so later data for
                    // the source is still taken in.
                    dataSourceLists[source].Removelistener(listener);
                }
                result = true;
            }
            return result;
        }

        public static void ResponceDataSource(string source, string data) 
        {
            lock (lockList)
            {
              
                // Data for a source nobody has subscribed to is dropped, since no pool is created
                // here.
                if (dataSourceLists.ContainsKey(source))
                {
                    dataSourceLists[source].Update(data);
                    dataSourceLists[source].Finish();
                }
            }
        }
    }
}
