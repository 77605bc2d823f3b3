using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model;
using RendaDex.Media.Model.Other;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;
using System.IO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Terminal.Player.Manager;
using System.Threading.Tasks;

namespace RendaDex.Media.Terminal.Player
{
    public class Adapter
    {
        private int remotePort;
        private string resourcePath;
        private string weixinPath;
        private string playerCode;
        public Adapter(int remotePort)
        {
            this.remotePort = remotePort;
        }

        /// <summary>
        /// Stays empty until the first successful DeviceID reply; a failed request leaves it empty,
        /// so the next read asks again.
        /// </summary>
        private string deviceID = "";

        public string ResourcePath
        {
            get
            {
                if (!string.IsNullOrEmpty(this.resourcePath))
                {
                    return this.resourcePath;
                }
                // 3001 asks for the resource path. Any reply other than 3002, including the 0 that
                // DoSocket returns on failure, yields null and caches nothing.
                KeyValuePair<int, byte[]> kv = DoSocket(3001, null, remotePort);
                if (kv.Key == 3002)
                {
                    this.resourcePath = MessageHelper.Unpack<string>(kv.Value);
                    return this.resourcePath;
                }
                return null;
            }
        }

        public string WeiXinResourcePath
        {
            get
            {
                if (!string.IsNullOrEmpty(this.weixinPath))
                {
                    return this.weixinPath;
                }
                KeyValuePair<int, byte[]> kv = DoSocket(3009, null, remotePort);
                if (kv.Key == 3010)
                {
                    this.weixinPath = MessageHelper.Unpack<string>(kv.Value);
                    return this.weixinPath;
                }
                return null;
            }
        }

        public string PlayerCode
        {
            get
            {
                // No cache check: every read makes a round trip, even though the last value is
                // stored in playerCode.
                KeyValuePair<int, byte[]> kv = DoSocket(3011, null, remotePort);
                if (kv.Key == 3012)
                {
                    this.playerCode = MessageHelper.Unpack<string>(kv.Value);
                    return this.playerCode;
                }
                return null;
            }
        }

        public string RequestProgram()
        {
            KeyValuePair<int, byte[]> kv = DoSocket(3003, null, remotePort);
            if (kv.Key == 3004)
            {
                return MessageHelper.Unpack<string>(kv.Value);
            }
            return null;
        }

        public string RequestTextProgram()
        {
            KeyValuePair<int, byte[]> kv = DoSocket(3005, null, remotePort);
            if (kv.Key == 3006)
            {
                return MessageHelper.Unpack<string>(kv.Value);
            }
            return null;
        }

        public T GetRequestData<T>(int mesType, object param)
        {
            KeyValuePair<int, byte[]> kv = DoSocket(mesType, param, remotePort);
            var result = default(T);
            // The reply type must equal the request type and carry a non-empty body; otherwise
            // default(T), such as null or 0, is returned.
            if (kv.Key == mesType && kv.Value != null && kv.Value.Length > 0)
            {
                result = MessageHelper.Unpack<T>(kv.Value);
            }
            return result;
        }

        public void RegisterAdIds(List<string> ids)
        {
            // The reply is read and acknowledged, then discarded.
            DoSocket(4011, ids, remotePort);
        }

        public void RequestData(int mesType, object param)
        {
            DoSocket(mesType, param, remotePort);
        }

        public void RequestUpdateAttribute(List<PlayerAttributeModel> models)
        {
            // Null or empty lists send nothing.
            if (models == null || models.Count < 1)
            {
                return;
            }
            // Sent on a background task so the caller does not wait; the reply is discarded.
            Task.Factory.StartNew(() =>
            {
                DoSocket(3021, models, remotePort);
            });
        }

        public string ServerIP
        {
            get
            {
                KeyValuePair<int, byte[]> kv = DoSocket(3007, null, remotePort);
                if (kv.Key == 3008)
                {
                    return MessageHelper.Unpack<string>(kv.Value);
                }
                return null;
            }
        }

        public string WebPort
        {
            get
            {
                KeyValuePair<int, byte[]> kv = DoSocket(3025, null, remotePort);
                if (kv.Key == 3026)
                {
                    return MessageHelper.Unpack<string>(kv.Value);
                }
                return null;
            }
        }

        public string DeviceID
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(deviceID))
                {
                    return deviceID;
                }
                KeyValuePair<int, byte[]> kv = DoSocket(3017, null, remotePort);
                if (kv.Key == 3018)
                {
                    deviceID = MessageHelper.Unpack<string>(kv.Value);
                    return deviceID;
                }
                return null;
            }
        }

        private string deviceName = "";
        public string DeviceName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(deviceName))
                {
                    return deviceName;
                }
                // Relative to the application base directory; the file's whole content, including
                // any trailing newline, becomes the name.
                string fPath = AppDomain.CurrentDomain.BaseDirectory + "temp\\player\\local_name";
                if (File.Exists(fPath))
                {
                    deviceName = File.ReadAllText(fPath);
                }
                // Returns an empty string when the file is missing, and checks again on the next
                // read.
                return deviceName;
            }
        }
        private string programID = "";
        public string ProgramID
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(programID))
                {
                    return programID;
                }
                string fPath = AppDomain.CurrentDomain.BaseDirectory + "temp\\player\\programID";
                if (File.Exists(fPath))
                {
                    programID = File.ReadAllText(fPath);
                }
                return programID;
            }
        }

        private KeyValuePair<int, byte[]> DoSocket(int messageType, object param, int remotePort)
        {
            try
            {
                // Called before every request.
                system_clear.FlushMemory();
                using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), remotePort));

                    TCPSafeOperator.Send(client, MessageHelper.Pack(messageType, param));

                    byte[] buf = TCPSafeOperator.Receive(client, 4);
                    // The reply header is two 32-bit big-endian integers, message type then body
                    // length, converted to host order.
                    int recvType = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
                    buf = TCPSafeOperator.Receive(client, 4);
                    int count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
                    buf = null;
                    // A zero length leaves the body null, so a reply with no payload returns the
                    // type with a null body.
                    if (count > 0)
                    {
                        buf = TCPSafeOperator.Receive(client, count);
                    }
                    // The acknowledgement goes out only after the full reply has been read, and
                    // before shutdown.
                    TCPSafeOperator.Send(client, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                    client.Shutdown(SocketShutdown.Both);
                    return new KeyValuePair<int, byte[]>(recvType, buf);
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
            }
            catch (SocketException e)
            {
            }
            catch (Exception ex)
            {
                // Other errors are logged under the application name; thread-abort and socket
                // errors above, such as the service not listening, are dropped silently.
                NTrace.LogAppError(App.AppName, ex);
            }
            // Failure result: key 0 matches no expected reply type, so callers fall back to null
            // or default.
            return new KeyValuePair<int, byte[]>(0, null);
        }
    }
}
