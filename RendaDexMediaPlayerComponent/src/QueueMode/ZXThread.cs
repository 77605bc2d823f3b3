/*
 * Runs one background STA thread that listens for UDP datagrams on a port. For each datagram it
 * echoes the buffer back to the sender, decodes the bytes as GB2312 and hands the text to a
 * thread-pool worker. That worker tries both ZXData parsers and raises the matching static event.
 * Start and Stop toggle IsRunning under a lock so that repeated calls do nothing, and Stop ends
 * the thread with Abort and Join.
 */
using RendaDex.Media.Constant;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QueueMode
{
    public static class ZXThread
    {
        public static int UdpPort { get; set; }
        /// <summary>
        /// Created on demand by Start and cleared by Stop, since a Thread object cannot be started
        /// a second time.
        /// </summary>
        private static Thread cbThread = null;
        /// <summary>
        /// Guarded by lckObj so that concurrent Start or Stop calls act only once: a second Start
        /// while running, or a Stop while stopped, returns immediately.
        /// </summary>
        private static bool IsRunning = false;
        private static object lckObj = new object();

        public static void Start(int udpPort)
        {
            try
            {
                lock (lckObj)
                {
                    if (IsRunning)
                        return;

                    IsRunning = true;
                }

                // Thread creation and start happen outside the lock; as a background thread, it
                // doesn't keep the process alive.
                if (cbThread == null)
                {
                    cbThread = new Thread(new ParameterizedThreadStart(cbThreadRun));
                    cbThread.SetApartmentState(ApartmentState.STA);
                    cbThread.IsBackground = true;
                }

                // The port is stored before the thread starts because cbThreadRun reads it once
                // when it begins; changing the port later needs Stop and then Start.
                UdpPort = udpPort;
                cbThread.Start();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        public static void Stop()
        {
            try
            {
                lock (lckObj)
                {
                    if (!IsRunning)
                        return;

                    IsRunning = false;
                }

                // Abort ends the receive loop. The loop catches ThreadAbortException, but the
                // runtime raises it again at the end of each catch block, so the thread still
                // exits; Join then waits for it.
                cbThread.Abort();
                cbThread.Join();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
            finally
            {
                cbThread = null;
            }
        }

        /// <summary>
        /// 开启线程
        /// </summary>
        /// <param name="state"></param>
        private static void cbThreadRun(object state)
        {
            try
            {
                EndPoint local_point = new IPEndPoint(IPAddress.Any, UdpPort);

                while (true)
                {
                    try
                    {
                        // Each pass creates, binds and disposes a fresh socket and buffer with a
                        // 500 ms receive timeout. A timeout surfaces as a SocketException with
                        // TimedOut, which the filter below swallows, so the loop simply tries
                        // again.
                        byte[] buffer = new byte[1024];
                        string data = string.Empty;

                        //实例化监听端口的套接字对象
                        using (Socket socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            //设置超时时间
                            socketWatch.ReceiveTimeout = 500;

                            //绑定端口
                            socketWatch.Bind(local_point);

                            EndPoint remotePoint = new IPEndPoint(0, 0);

                            //接受发送空消息端的消息
                            int length = socketWatch.ReceiveFrom(buffer, ref remotePoint);
                            // Only the received bytes are decoded as GB2312; a zero-length
                            // datagram yields an empty string and is skipped.
                            data = Encoding.GetEncoding("GB2312").GetString(buffer, 0, length);

                            // The whole 1024-byte buffer, the received bytes followed by zeros, is
                            // sent back to the sender as a reply.
                            socketWatch.SendTo(buffer, remotePoint);
                        }

                        if (string.IsNullOrEmpty(data))
                            continue;

                        //开启解析线程
                        ThreadPool.UnsafeQueueUserWorkItem(PickDataThreadRun, data);
                    }
                    catch (ThreadAbortException) { }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut) { }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError("Player", ex);
                        // Other errors, such as a failed Bind, are logged and followed by a 500 ms
                        // pause, so a persistent failure doesn't spin the loop.
                        Thread.Sleep(500);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="state"></param>
        private static void PickDataThreadRun(object state)
        {
            if (state == null)
                return;

            string data = state as string;
            if (string.IsNullOrEmpty(data))
                return;

            // Both parsers run on every message, but a call message needs 7 or 8 comma fields and
            // a wait message exactly 3, so at most one event fires.
            ZXData parsed = ZXData.tryParse_call(data);
            if (parsed != null)
                OnPickCallDataEvent(parsed);
            parsed = ZXData.tryParse_wait(data);
            if (parsed != null)
                OnPickWaitDataEvent(parsed);
        }

        #region Event
        public static event CBPickCallDataEventHandler PickDataCallEventHandler;

        /// <summary>
        /// Raises the call event only when a handler is attached; otherwise the data is dropped.
        /// </summary>
        private static void OnPickCallDataEvent(ZXData data)
        {
            if (PickDataCallEventHandler != null)
                PickDataCallEventHandler(data);
        }

        public static event CBPickWaitDataEventHandler PickWaitDataEventHandler;

        private static void OnPickWaitDataEvent(ZXData data)
        {
            if (PickWaitDataEventHandler != null)
                PickWaitDataEventHandler(data);
        }
        #endregion
    }
}
