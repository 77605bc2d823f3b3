using System;
using System.Net;
using System.Text;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// The frames of the local TCP protocol (ports 6103 and 6104): [int32 type][int32 length][payload],
    /// both numbers big-endian; the payload is the JSON text of the object in UTF-8, and no object
    /// gives length 0.
    /// </summary>
    public static class MessageHelper
    {
        public static byte[] Pack(int type)
        {
            return Pack(type, null);
        }

        public static byte[] Pack(int type, object payload)
        {
            byte[] body = payload == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonHelper.SerializeObject(payload));
            byte[] frame = new byte[8 + body.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(type)).CopyTo(frame, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length)).CopyTo(frame, 4);
            body.CopyTo(frame, 8);
            return frame;
        }

        /// <summary>The object of a frame's payload; default(T) for no payload (null or empty).</summary>
        public static T Unpack<T>(byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                return default(T);
            }
            return JsonHelper.DeserializeObject<T>(Encoding.UTF8.GetString(payload));
        }
    }
}
