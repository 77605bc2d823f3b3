/*
 * Abstract contract through which elements and views talk to the host: string-keyed GetData,
 * SendData and AttachObserver calls, plus read-only device and server settings and a bitmap
 * loader. The constants are the keys these calls use. In the views shown, the observer calls pair
 * a feature key such as PLAYERCODE or PRINT with ADDLISTENER or REMOVELISTENER.
 */
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.PlayerComponent.Core
{
    public abstract class IDataProvider
    {
        public const string SERVER_IP = "server_ip";
        public const string WEATHER="weather";
        public const string CURRENT_WEATHER = "current_weather";
        public const string HIGHWAY_INFO = "highwayinfo";
        public const string VOLUME = "volume";
        public const string ADVERTISEMENT = "advertisement";
        public const string WEB_PICTURE = "webpicture";
        public const string DATATABLE = "table";
        public const string WEIXIN = "weixin";
        public const string PRINT = "print";
        public const string PRINTTASK = "printtask";
        public const string PLAYERCODE = "playercode";
        public const string DATASOURCE = "datasource";
        public const string QUEUENEW = "queuenew";
        public const string ADDLISTENER = "addlistener";
        public const string REMOVELISTENER = "removelistener";
        public const string DATAEXCHANGE = "dataexchange";
        public const string LOG = "log";
        public const string CLICK = "click";
        public const string UPDATERESOURCE = "updateresource";
        /// <summary>
        /// Parameters are passed through as given; PreviewPlayer calls this with PRINTTASK and one
        /// integer and casts the result to IList&lt;string&gt;.
        /// </summary>
        public abstract object GetData(string type, params object[] parameters);
        public abstract void SendData(string type, params object[] parameters);
        /// <summary>
        /// The views pass themselves as the single observer argument and later receive results
        /// through their OnFinished callbacks.
        /// </summary>
        public abstract void AttachObserver(string type, string action, params object[] observer);
        public abstract string FilePrefix { get; }
        public abstract string WeiXinFilePrefix { get; }
        public abstract string PlayerCode { get; }
        public abstract string ServerIP { get; }
        public abstract string WebPort { get; }
        public abstract string DeviceID { get; }
        public abstract string DeviceName { get; }
        public abstract System.Drawing.Bitmap GetBitmap(string url, int width, int height);
  
        public abstract void OnAction(ActionData data);
        public abstract string ProgramID { get; }
    }
}
