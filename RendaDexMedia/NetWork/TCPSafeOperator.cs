using System.Net.Sockets;

namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// Whole reads and writes on a stream socket: TCP may hand over a message in pieces.
    /// </summary>
    public static class TCPSafeOperator
    {
        /// <summary>Reads exactly <paramref name="count"/> bytes; a connection closed before gives ConnectionReset.</summary>
        public static byte[] Receive(Socket socket, long count)
        {
            byte[] buffer = new byte[count];
            int received = 0;
            while (received < buffer.Length)
            {
                int n = socket.Receive(buffer, received, buffer.Length - received, SocketFlags.None);
                if (n == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                received += n;
            }
            return buffer;
        }

        public static void Send(Socket socket, byte[] data)
        {
            int sent = 0;
            while (sent < data.Length)
            {
                sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
        }
    }
}
