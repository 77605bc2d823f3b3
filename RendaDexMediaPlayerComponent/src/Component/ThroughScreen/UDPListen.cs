/*
 * Static UDP receiver shared by all regions. Start sets IsRunning under a lock and runs one
 * background thread. That thread repeatedly binds a fresh socket on UdpPort, waits up to 500 ms
 * for a datagram, decodes it as GB2312, sends the buffer back to the sender and hands the text to
 * the thread pool, which raises pickDataEventHandler. Stop clears IsRunning, aborts and joins the
 * thread, then discards it so the next Start builds a new one.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    /// <summary>
    /// 透屏UDP监听服务
    /// </summary>
    public static class UDPListen
    {
        public static int UdpPort { get; set; }

        public static void Start(int udpPort)
        {
            try
            {
                // The check and the set happen together under the lock, so only one of two
                // concurrent Start calls proceeds.
                lock (lckObj)
                {
                    //　已在运行中
                    if (IsRunning) return;
                    IsRunning = true;
                }

                // A Thread can be started only once, so a new one is created whenever Stop has
                // cleared cbThread.
                if (cbThread == null)
                {
                    cbThread = new Thread(cbThreadRun);
                    cbThread.SetApartmentState(ApartmentState.STA);
                    cbThread.IsBackground = true;
                }
                // The thread reads UdpPort when it begins, so a new port takes effect only after
                // Stop and Start.
                UdpPort = udpPort;
                //启动
                cbThread.Start();
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (System.Exception ex)
            {
                NTrace.LogAppError("Player",ex);
                return;
            }
        }

        public static void Stop()
        {
            try
            {
                lock (lckObj)
                {
                    //　未在运行中
                    if (!IsRunning) return;
                    IsRunning = false;
                }

                // Abort raises ThreadAbortException in the listener, whose catch blocks return;
                // Join waits until it has exited.
                cbThread.Abort();
                cbThread.Join();
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (System.Exception ex)
            {
                NTrace.LogAppError("Player", ex);
                return;
            }
            finally
            {
                // Runs even on the early return when already stopped, leaving cbThread null in
                // every case.
                cbThread = null;
            }
        }

        private static void cbThreadRun(object state)
        {
            try
            {
                // Listens on all IPv4 addresses of this machine.
                EndPoint point = new IPEndPoint(IPAddress.Any, UdpPort);
                while (true)
                {
                    try
                    {
                        byte[] data = new byte[1024];
                        string sData = string.Empty;
                        // A socket is created, bound and disposed on every pass, so the port is
                        // held only while one receive is pending.
                        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            // The timeout makes ReceiveFrom throw TimedOut every 500 ms without
                            // data; that case just loops.
                            socket.ReceiveTimeout = 500; //单位毫秒
                            socket.Bind(point);
                            EndPoint remote = new IPEndPoint(0, 0);
                            int length = socket.ReceiveFrom(data, ref remote);
                            // Only the received length is decoded, not the whole 1024-byte buffer.
                            sData = Encoding.GetEncoding("GB2312").GetString(data, 0, length); //编码格式为GB2312
                            NTrace.LogMessage(sData);

                            // Sends the whole 1024-byte buffer to the remote endpoint the datagram
                            // came from.
                            socket.SendTo(data, remote);
                        }
                        if (string.IsNullOrEmpty(sData))
                            continue;

                        // Handing off to the pool lets the loop bind again right away; subscribers
                        // therefore run on pool threads.
                        ThreadPool.UnsafeQueueUserWorkItem(DataThreadRun, sData);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        continue;
                    }
                    catch (System.Exception ex)
                    {
                        NTrace.LogAppError("Player", ex);
                        // Any other error is logged and the loop pauses 500 ms before binding
                        // again.
                        Thread.Sleep(500);
                        continue;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (System.Exception ex)
            {
                NTrace.LogAppError("Player", ex);
                return;
            }
        }

        private static void DataThreadRun(object state)
        {
            if (state == null)
                return;
            var message = state as string;
            if (string.IsNullOrEmpty(message))
                return;

            // Only non-empty strings reach subscribers.
            OnPickDataEvent(message);
        }

        private static Thread cbThread = null;
        private static bool IsRunning = false;
        private static object lckObj = new object();

        #region 事件中心

        public delegate void PickDataEventHandler(object obj);

        /// <summary>
        /// Subscribers are invoked on a thread-pool thread and must marshal any UI work themselves.
        /// </summary>
        static public event PickDataEventHandler pickDataEventHandler;

        /// <summary>
        /// 发送采集数据
        /// </summary>
        /// <param name="data">数据</param>
        private static void OnPickDataEvent(object data)
        {
            // With no subscriber the message is dropped.
            if (pickDataEventHandler != null)
            {
                pickDataEventHandler(data);
            }
        }

        #endregion
    }
}
