using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.Serialization;
using RendaDex.Media.Print;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Constant;
using RendaDex.Media.NetWork;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Localization;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Terminal.Player.Manager;

namespace RendaDex.Media.Terminal.Player
{
    internal class LocalServer
    {
        /// <summary>
        /// Upper bound for a payload length, 1 GiB (1024 × 1024 × 1024 bytes); a header announcing
        /// more than this is refused without reading the payload.
        /// </summary>
        private const long MaxMessageLength = 1073741824L;
        /// <summary>
        /// Chunk size used only while discarding the buffered bytes of a refused oversize message.
        /// </summary>
        private const int ReceiveBufferSize = 1024;

        private int port;
        private Socket socket;
        private Thread thread;
        /// <summary>
        /// Starts as true, so the first Start call runs Stop; with no socket or thread yet, that
        /// only clears the flag, and Start sets it again before the accept thread begins.
        /// </summary>
        private bool isrunning = true;


        /// <summary>
        /// Only stores the port; nothing is bound until Start.
        /// </summary>
        public LocalServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Target of the player commands. When it is null, those commands are still answered with
        /// their success replies, and state queries send false or null.
        /// </summary>
        internal ILocalServerObserver LocalServerObserver { get; set; }
        public Adapter Adapter { get; set; }

        public void Start()
        {
            if (isrunning)
            {
                Stop();
            }
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.1"), port));
            socket.Listen(1024);

            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "local server";
            // Must be set before thread.Start, because Run's loop exits as soon as it sees false.
            isrunning = true;
            thread.Start();
        }

        public void Stop()
        {
            // Cleared first, so the accept loop and any session starting now see the stop before
            // the socket goes away.
            isrunning = false;
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // A listening socket has no connection to shut down.
                }
                finally
                {
                    // Closing the listener makes the blocked Accept in Run fail, so that loop
                    // re-checks isrunning and ends.
                    socket.Close();
                    socket = null;
                }
            }
            if (thread != null)
            {
                try
                {
                    // Abort raises ThreadAbortException inside the accept thread; Run catches it,
                    // the runtime raises it again at the end of that catch, and the thread ends.
                    thread.Abort();
                }
                catch (ThreadAbortException e)
                {

                }
                finally
                {
                    thread = null;
                }
            }
        }

        /// <summary>
        /// 监听线程处理函数
        /// </summary>
        private void Run()
        {
            // Each accepted connection is served on a pool thread, so one slow client does not
            // block further accepts. An Interrupted error, as when the listener is closed, is
            // logged; other socket errors are dropped and the loop tries again.
            while (isrunning)
            {
                try
                {
                    Socket conn = socket.Accept();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Session), conn);
                }
                catch (SocketException ex)
                {
                    if (ex.ErrorCode == (int)SocketError.Interrupted)
                    {
                        NTrace.LogAppError(App.AppName, "已取消阻止 Socket 调用的操作");
                    }
                }
                catch (ThreadAbortException e)
                {
                }
                catch (Exception e)
                {
                    NTrace.LogAppError(App.AppName, e);
                }
            }
        }

        /// <summary>
        /// Each request is a 4-byte message type and a 4-byte payload length, both in network
        /// (big-endian) byte order, followed by the payload. The loop serves requests one after
        /// another on the same connection until an Ack arrives or an exception ends it.
        /// </summary>
        public void Session(object arg)
        {
            // A connection that is dequeued after Stop is not served.
            if (!isrunning)
            {
                return;
            }
            Socket conn = arg as Socket;
            try
            {
                var remoteAddress = conn.RemoteEndPoint.ToString();

                // A client that stays silent for more than 60 seconds, or stops reading replies,
                // makes the next Receive or Send throw a SocketException, which ends the session.
                conn.ReceiveTimeout = 60 * 1000;
                conn.SendTimeout = 60 * 1000;
                while (true)
                {
                    string logText = string.Format(LocalizationManager.Get("fmtPluginListenReceiveFrom"), remoteAddress) + ",";
                    // TCPSafeOperator.Receive is asked for an exact byte count, so the header is
                    // read as two separate 4-byte reads.
                    byte[] buf = TCPSafeOperator.Receive(conn, 4);
                    // Example: header bytes 00 00 01 2C mean 300 in network order; on a
                    // little-endian host BitConverter reads them reversed, and NetworkToHostOrder
                    // swaps them back to 300.
                    int recvType = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
                    buf = TCPSafeOperator.Receive(conn, 4);
                    // The length is read as a signed 32-bit value and then widened to long, so it
                    // ranges from -2147483648 to 2147483647; zero or a negative value means there
                    // is no payload.
                    long count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));

                    logText += string.Format(LocalizationManager.Get("fmtPluginListenTypeLength"), recvType, count);
                    // Only bytes already waiting on the socket are drained, in 1024-byte chunks,
                    // before a Fail reply is sent and the loop waits for the next request.
                    if (count > MaxMessageLength)
                    {
                        logText += "," + LocalizationManager.Get("PluginListenMessageTooLong");
                        NTrace.LogAppError(App.AppName, logText);
                        while (conn.Available > 0)
                        {
                            var data = new byte[ReceiveBufferSize];
                            conn.Receive(data);
                        }
                        TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeFail));
                        continue;
                    }
                    if (0 < count)
                    {
                        buf = TCPSafeOperator.Receive(conn, count);
                    }
                    else
                    {
                        // Reset to null so that buf does not still hold the 4 length bytes, which
                        // a case would otherwise unpack as its payload.
                        buf = null;
                    }

                    // Most cases act first and then reply; each reply is a packed message whose
                    // type names the outcome, and a few also carry a value.
                    switch (recvType)
                    {
                        // Ack is how the client ends the session: the connection is shut down and
                        // closed here, and the finally block closes it again on the way out.
                        case (int)SocketMessageTypeEnum.SocketMessageTypeAck:
                            try
                            {
                                conn.Shutdown(SocketShutdown.Both);
                            }
                            catch (ThreadAbortException e)
                            {
                            }
                            catch (SocketException e)
                            {
                            }
                            catch (ObjectDisposedException e)
                            {
                            }
                            finally
                            {
                                conn.Close();
                            }
                            return;
                        // Player commands: each one forwards to the observer when one is set, and
                        // replies with its success type whether or not an observer was set.
                        case (int)SocketMessageTypeEnum.PlayerPlay:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Play();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeASuccess));
                            break;
                        case (int)SocketMessageTypeEnum.PlayerStop:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Stop();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeASuccess));
                            break;
                        case (int)SocketMessageTypeEnum.PlayerPause:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Pause();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeASuccess));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerReset:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Reset();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerResetSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerStart:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Start();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerStartSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerClose:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.PlayerClose();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerCloseSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerToFront:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.BringPlayerToFront();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerToFrontSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerVisible:
                            // Without an observer, the player is reported as not visible.
                            bool isVisible = false;
                            if (LocalServerObserver != null)
                            {
                                isVisible = LocalServerObserver.PlayerVisible;
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeSuccess, isVisible));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerVisibleSet:
                            // The payload is a packed bool giving the requested visibility.
                            bool visible = MessageHelper.Unpack<bool>(buf);
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.PlayerVisible = visible;
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerVisibleSetSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.LocalRequestSetProgram:
                            NTrace.LogAppMessage(App.AppName, "LocalRequestSetProgram");
                            string programXml = MessageHelper.Unpack<string>(buf);
                            // An empty or null program is only logged, not rejected; it is still
                            // passed to the observer and answered as a success.
                            if(string.IsNullOrEmpty(programXml))
                            {
                                NTrace.LogAppMessage(App.AppName, "LocalRequestSetProgram   string.IsNullOrEmpty(ed)");
                            }

                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.SetProgram(programXml);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerSetProgramSuccess));
                            break;
                        case (int)SocketMessageTypeEnum.LocalRequestProgramStop:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.StopProgram();
                            }
                            // This reply and the next two use literal type codes rather than enum
                            // members.
                            TCPSafeOperator.Send(conn, MessageHelper.Pack(3122));
                            break;
                        case (int)SocketMessageTypeEnum.LocalRequestSetProgramText:
                            string textProgram = MessageHelper.Unpack<string>(buf);
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.SetTextProgram(textProgram);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack(3124));
                            break;
                        case (int)SocketMessageTypeEnum.LocalRequestProgramTextStop:
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.StopTextProgram();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack(3126));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerExit:
                            // The reply is sent before Exit is called, so the client is answered
                            // before the observer acts on the exit.
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.PlayerExitSuccess));
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.Exit();
                            }
                            break;

                        case (int)SocketMessageTypeEnum.RequestPlayProgramAction:
                            ActionData action = MessageHelper.Unpack<ActionData>(buf);
                            if (LocalServerObserver != null)
                            {
                                LocalServerObserver.DoAction(action);
                            }
                            // The reply echoes the request type.
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.RequestPlayProgramAction));
                            break;

                        // A literal type that is only answered with an Ack; nothing else is done.
                        case 4103:
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;

                        case (int)SocketMessageTypeEnum.GetPlayerState:
                            // Stays null when no observer is set, and is packed as the reply's
                            // value either way.
                            List<ElementStatus> elementStatus = null;
                            if (LocalServerObserver != null)
                            {
                                elementStatus = LocalServerObserver.GetPlayerStatus();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.GetPlayerStateSuccess, elementStatus));
                            break;

                        case (int)SocketMessageTypeEnum.RequestAddDataSource:
                            List<string> sources = MessageHelper.Unpack<List<string>>(buf);
                            // The first two strings are passed on as a pair; entries beyond the
                            // second are ignored, and a list with fewer than two entries is
                            // skipped but still acknowledged.
                            if (sources.Count > 1)
                            {
                                DataSourceManager.ResponceDataSource(sources[0], sources[1]);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;
                        case (int)SocketMessageTypeEnum.SetQueueSource:
                            List<QueueModel> queues = MessageHelper.Unpack<List<QueueModel>>(buf);
                            // A null list is skipped but still acknowledged.
                            if (queues != null)
                            {
                                QueueManager.ResponceSource(queues);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;
                        case (int)SocketMessageTypeEnum.RequestSyncIoData:
                            DataExchangeModel dataIO = MessageHelper.Unpack<DataExchangeModel>(buf);
                            // A null model is skipped but still acknowledged.
                            if (dataIO != null)
                            {
                                DataExchangeManager.ResponceSource(dataIO);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;

                        case (int)SocketMessageTypeEnum.GetPlayerState2:
                            string statestr = null;
                            if (LocalServerObserver != null)
                            {
                                statestr = LocalServerObserver.GetProgramState();
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.GetPlayerStateSuccess2, statestr));
                            break;

                        case 4012:
                            // The reply goes out before the ad list synchronization runs, so the
                            // client does not wait on it.
                            TCPSafeOperator.Send(conn, MessageHelper.Pack(4012));
                            AdvertisementDateManager.SynchronizeAdList();
                            break;
                        case 4014:
                            // Here the order is reversed: the error text is handed over first and
                            // the reply follows.
                            AdvertisementDateManager.SendLoadError(MessageHelper.Unpack<string>(buf));
                            TCPSafeOperator.Send(conn, MessageHelper.Pack(4014));
                            break;
                        case (int)SocketMessageTypeEnum.RequestWeiXinTaskLoading:
                            WeiXinPrintManager.Instance.AddWeixinTaskLoding();
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;
                        case (int)SocketMessageTypeEnum.RequestAddWeiXinTask:
                            string printTask = MessageHelper.Unpack<string>(buf);
                            // A null task string is skipped but still acknowledged.
                            if (printTask != null)
                            {
                                WeiXinPrintManager.Instance.AddWeixinTask(printTask);
                            }
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            break;
                        case (int)SocketMessageTypeEnum.RequestPlayerCodeChanged:
                            // Answered first, as 4012: the new code is then asked of the terminal service (3011).
                            TCPSafeOperator.Send(conn, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                            WeiXinPrintManager.Instance.ResponceCodeListener();
                            break;
                    }
                }
            }
            catch (SocketException ex)
            {
                // A client that drops or idles past the timeout ends only its own session: thrown
                // on from this pool thread it would end the whole process.
                if (ex.SocketErrorCode != SocketError.Interrupted)
                {
                    NTrace.LogAppError(App.AppName, ex);
                }
                return;
            }
            catch (ThreadAbortException e)
            {
                // An abort, or a socket already disposed as during shutdown, ends the session
                // without logging.
                return;
            }
            catch (ObjectDisposedException e)
            {
                return;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and ends only this session, for the same reason
                // given for socket errors.
                NTrace.LogAppError(App.AppName, ex);
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the Ack case, which has already
                // closed the socket.
                conn.Close();
            }
        }
    }
}
