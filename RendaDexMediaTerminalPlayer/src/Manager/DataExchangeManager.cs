/*
 * Relays data-exchange records to subscribed listeners through one shared pool, with every call
 * serialized on lockList. RequestListener itself hands back nothing, so a listener learns of data
 * only when ResponceSource later runs Update then Finish on the pool.
 */
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public static class  DataExchangeManager
    {

        private static DataPool<Model.DB.DataExchangeModel> dataExchangeListeners = new DataPool<Model.DB.DataExchangeModel>();

        private static readonly object lockList = new object();

        

        public static bool RequestListener(IonFinishListener<Model.DB.DataExchangeModel> listener)
        {
            bool result = false;
            lock (lockList)
            {
                dataExchangeListeners.Addlistener(listener);
                result = true;
            }
            return result;
        }

        public static bool RemoveListener(IonFinishListener<Model.DB.DataExchangeModel> listener)
        {
            bool result = false;
            lock (lockList)
            {
                dataExchangeListeners.Removelistener(listener);
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Publishing and subscription changes never overlap because both take lockList.
        /// </summary>
        public static void ResponceSource(Model.DB.DataExchangeModel data) 
        {
            lock (lockList)
            {
                dataExchangeListeners.Update(data);
                dataExchangeListeners.Finish();
            }
        }
    }
}
