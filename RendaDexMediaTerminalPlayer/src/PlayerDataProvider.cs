/*
 * Adapts the player's data-provider interface to the Adapter and the managers. GetData answers
 * queries by lowercased element type, mostly by forwarding a numeric request to the Adapter.
 * SendData forwards uploads and resource-update requests. AttachObserver routes listener
 * subscriptions for player code, print status, data sources, queue and data exchange to the
 * matching manager, and for the last three also sends the Adapter a request. Three string
 * properties are cached after their first non-empty read; the rest read the Adapter every time.
 */
using System.Collections.Generic;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Terminal.Player.Manager;

namespace RendaDex.Media.Terminal.Player
{
    public class PlayerDataProvider : PlayerComponent.Core.IDataProvider
    {
        /// <summary>
        /// Source of every request code and property value used below; set once by the constructor.
        /// </summary>
        private Adapter adapter;

        /// <summary>
        /// Set by the first unforced updateresource send and never reset here; GetData reports it.
        /// </summary>
        private bool isUpdated;

        /// <summary>
        /// 数据文件资源路径前缀
        /// </summary>
        private string mFilePrefixTemp = string.Empty;

        private string mWeiXinFileTemp = string.Empty;

        private string mPlayerCode = string.Empty;
        public PlayerDataProvider(Adapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Unknown element types, and any case whose argument checks fail, return null.
        /// </summary>
        public override object GetData(string elementType, params object[] parameters)
        {
            object result = null;
            switch (elementType.ToLower())
            {
                case "weather":
                    // The first parameter goes to the Adapter as is under request code 4003; the
                    // next two cases do the same with 4004 and 4005.
                    if (0 == parameters.Length)
                        break;
                    result = adapter.GetRequestData<List<WeatherModel>>(4003, parameters[0]);
                    break;
                case "current_weather":
                    if (0 == parameters.Length)
                        break;
                    result = adapter.GetRequestData<CurrentWeatherModel>(4004, parameters[0]);
                    break;
                case "table":
                    if (0 == parameters.Length)
                        break;
                    result = adapter.GetRequestData<Model.Other.SWDataTableModel>(4005, parameters[0]);

                    break;
                case"updateresource":
                    result = isUpdated;
                    break;
                case "advertisement":
                    // Expects parameters as listener, advertisement id, then action, where the
                    // action is addlistener or removelistener in any letter case; any other action
                    // leaves the result null.
                    if (0 == parameters.Length || (!(parameters[0] is PlayerComponent.Core.IonFinishListener<Model.AdData.AdListSendModel>)) || (!(parameters[1] is string))||(!(parameters[2] is string)))
                        break;
                    string type = (string)parameters[2];
                    PlayerComponent.Core.IonFinishListener<Model.AdData.AdListSendModel> adListListener = (PlayerComponent.Core.IonFinishListener<Model.AdData.AdListSendModel>)parameters[0];
                    string id = (string)parameters[1];
                    if ("addlistener" == type.ToLower())
                        result = Manager.AdvertisementDateManager.RequestAdList(id, adListListener);
                    else if ("removelistener" == type.ToLower())
                        result = Manager.AdvertisementDateManager.RemoveListener(id, adListListener);
                    break;
                case "printtask":
                    // parameters[0] must be a boxed int; the result is the head of the print
                    // queue, up to that many paths.
                    if (0 == parameters.Length || (!(parameters[0] is int)))
                        break;
                    int top = (int)parameters[0];
                    result = Manager.WeiXinPrintManager.Instance.GetTasks(top);
                    break;
            }

            return result;
        }

        public override void SendData(string type, params object[] parameters)
        {
            // Types match exactly here, unlike GetData and AttachObserver, which lowercase them
            // first.
            switch (type)
            {
                case "updateresource":
                    if (0 == parameters.Length)
                        break;
                    // parameters[0] must be a bool. A forced call always sends request 3013; an
                    // unforced one sends it only the first time. Example: calls with false, false,
                    // true send it on the first and third.
                    bool force = (bool)parameters[0];
                    if (force)
                    {
                        adapter.RequestData(3013, null);
                    }
                    else
                    {
                        if (!isUpdated)
                        {
                            isUpdated = true;
                            adapter.RequestData(3013, null);
                        }
                    }

                    break;
                case "log":
                    if (0 == parameters.Length)
                        break;
                    // The whole parameter array is passed on, under 4008 for log and 4009 for
                    // click.
                    adapter.RequestData(4008, parameters);
                    break;
                case "click":
                    if (parameters.Length == 0)
                        break;
                    adapter.RequestData(4009, parameters);
                    break;
            }
        }

        public override void OnAction(Model.ProgramData.ActionData data)
        {
            // Null actions are ignored; others go to the Adapter with request code 4101.
            if (data != null)
            {
                adapter.RequestData(4101, data);
            }
        }

        /// <summary>
        /// Dispatches on the lowercased type. The action must be non-blank and is compared
        /// case-insensitively with addlistener and removelistener; anything else changes no
        /// subscription.
        /// </summary>
        public override void AttachObserver(string type, string action, params object[] observer)
        {
            switch (type.ToLower())
            {
                case "playercode":
                    // Player-code and print-status listeners go to the WeiXinPrintManager
                    // singleton, so the first use here also starts its print worker.
                    if (string.IsNullOrWhiteSpace(action) || 0 == observer.Length || (!(observer[0] is PlayerComponent.Core.IonFinishListener<string>)))
                        break;
                    PlayerComponent.Core.IonFinishListener<string> codeListener = (PlayerComponent.Core.IonFinishListener<string>)observer[0];
                    WeiXinPrintManager codeManager = WeiXinPrintManager.Instance;
                    if ("addlistener" == action.ToLower())
                        codeManager.RequestCodeListener(codeListener);
                    else if ("removelistener" == action.ToLower())
                        codeManager.RemoveCodeListener(codeListener);
                    break;
                case "print":
                    if (string.IsNullOrWhiteSpace(action) || 0 == observer.Length || (!(observer[0] is PlayerComponent.Core.IonFinishListener<int>)))
                        break;
                    PlayerComponent.Core.IonFinishListener<int> printListener = (PlayerComponent.Core.IonFinishListener<int>)observer[0];
                    WeiXinPrintManager printManager = WeiXinPrintManager.Instance;
                    if ("addlistener" == action.ToLower())
                        printManager.RequestPrintListener(printListener);
                    else if ("removelistener" == action.ToLower())
                        printManager.RemovePrintListener(printListener);
                    break;
                case "datasource":
                    // Needs at least two observers: first the source name, which becomes null when
                    // it is not a string, then the listener.
                    if (string.IsNullOrWhiteSpace(action) || 1 >= observer.Length || (!(observer[1] is PlayerComponent.Core.IonFinishListener<string>)))
                        break;
                    string source = observer[0] as string;
                    PlayerComponent.Core.IonFinishListener<string> sourceListener = (PlayerComponent.Core.IonFinishListener<string>)observer[1];
                    if ("addlistener" == action.ToLower())
                    {
                        // The source is requested from the Adapter before the listener is
                        // registered.
                        adapter.RequestData(3015, source);
                        Manager.DataSourceManager.RequestSourceListener(source, sourceListener);
                    }
                    else if ("removelistener" == action.ToLower())
                    {
                        Manager.DataSourceManager.RemovePrintListener(source, sourceListener);
                    }
                    break;
                case "queuenew":
                    // Exactly one observer is accepted here and in dataexchange.
                    if (string.IsNullOrWhiteSpace(action) || 1 != observer.Length || (!(observer[0] is PlayerComponent.Core.IonFinishListener<List<QueueModel>>)))
                        break;
                    PlayerComponent.Core.IonFinishListener<List<QueueModel>> queueListener = (PlayerComponent.Core.IonFinishListener<List<QueueModel>>)observer[0];
                    if ("addlistener" == action.ToLower())
                    {
                        Manager.QueueManager.RequestListener(queueListener);
                    }
                    else if ("removelistener" == action.ToLower())
                    {
                        Manager.QueueManager.RemoveListener(queueListener);
                    }
                    // Sent after the subscription change, and for any action that passes the
                    // checks, removals included.
                    adapter.RequestData(3019, null);
                    break;
                case "dataexchange":
                    if (string.IsNullOrWhiteSpace(action) || 1 != observer.Length || (!(observer[0] is PlayerComponent.Core.IonFinishListener<Model.DB.DataExchangeModel>)))
                        break;
                    PlayerComponent.Core.IonFinishListener<Model.DB.DataExchangeModel> exchangeListener = (PlayerComponent.Core.IonFinishListener<Model.DB.DataExchangeModel>)observer[0];
                    if ("addlistener" == action.ToLower())
                    {
                        Manager.DataExchangeManager.RequestListener(exchangeListener);
                    }
                    else if ("removelistener" == action.ToLower())
                    {
                        Manager.DataExchangeManager.RemoveListener(exchangeListener);
                    }
                    // Likewise sent after add, remove or any other non-blank action.
                    adapter.RequestData(3023, null);
                    break;
            }
        }

        public override string FilePrefix
        {
            get
            {
                // Cached on the first non-empty read; a null or empty Adapter value is asked for
                // again on the next read. The next two properties work the same way.
                if (string.IsNullOrEmpty(mFilePrefixTemp))
                {
                    mFilePrefixTemp = adapter.ResourcePath;
                }
                return mFilePrefixTemp;
            }
        }

        public override string WeiXinFilePrefix
        {
            get
            {
                if (string.IsNullOrEmpty(mWeiXinFileTemp))
                {
                    mWeiXinFileTemp = adapter.WeiXinResourcePath;
                }
                return mWeiXinFileTemp;
            }
        }


        public override string PlayerCode
        {
            get
            {
                if (string.IsNullOrEmpty(mPlayerCode))
                {
                    mPlayerCode = adapter.PlayerCode;
                }
                return mPlayerCode;
            }
        }

        public override string ServerIP
        {
            get
            {
                return this.adapter.ServerIP;
            }
        }

        public override string WebPort
        {
            get
            {
                return this.adapter.WebPort;
            }
        }

        public override string DeviceID
        {
            get
            {
                return this.adapter.DeviceID;
            }
        }

        public override string DeviceName
        {
            get
            {
                return this.adapter.DeviceName;
            }
        }

        public override System.Drawing.Bitmap GetBitmap(string url, int width, int height)
        {
            return null;
        }

        public override string ProgramID
        {
            get { return this.adapter.ProgramID; }
        }
    }
}
