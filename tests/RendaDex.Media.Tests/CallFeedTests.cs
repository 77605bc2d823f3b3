/*
 * Drives the two static UDP listeners, ZXThread and UDPListen, over loopback. Each test picks a
 * free port, subscribes to the listener's static event, starts the listener, sends GB2312 text
 * until it is echoed, and then waits on a ManualResetEventSlim for the parsed result. The finally
 * blocks unsubscribe and stop the listener, so no handler or socket is left in the shared static
 * state, and a last probe checks that the port no longer answers. A third test holds a port
 * exclusively and expects both listeners to log their failed bind to the "Player" NLog logger.
 */
extern alias component;

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using component::QueueMode;
using component::RendaDex.Media.PlayerComponent.Component.ThroughScreen;
using Xunit;

namespace RendaDex.Media.Tests
{
    // Both listeners are static and rebind their port on every turn; the tests stop them in finally.
    public class CallFeedTests
    {
        /// <summary>
        /// Every datagram is encoded in GB2312 and every echo is decoded in GB2312, so the Chinese
        /// business field survives the round trip byte for byte.
        /// </summary>
        private static readonly Encoding Gb2312 = Encoding.GetEncoding("GB2312");

        private static int FreeUdpPort()
        {
            // Binding to port 0 lets the OS choose a free port; disposing the probe leaves that
            // number for the listener to bind.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        // A datagram sent while the listener is between two sockets is lost, so send until the echo comes back.
        private static byte[] SendUntilEchoed(int port, string text)
        {
            byte[] msg = Gb2312.GetBytes(text);
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a 300 ms receive timeout and 30 attempts, the helper waits roughly 9
                // seconds at most before it throws TimeoutException.
                client.Client.ReceiveTimeout = 300;
                for (int attempt = 0; attempt < 30; attempt++)
                {
                    // A receive timeout surfaces as SocketException; it is swallowed so that the
                    // same datagram is sent again on the next attempt.
                    try
                    {
                        client.Send(msg, msg.Length, new IPEndPoint(IPAddress.Loopback, port));
                        IPEndPoint from = null;
                        return client.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                    }
                }
            }
            throw new TimeoutException("no echo from port " + port);
        }

        // Once stopped, nothing answers on the port (Mono reuses addresses, so a bind would not tell).
        private static void AssertNoEcho(int port)
        {
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 1000;
                client.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                IPEndPoint from = null;
                // No echo within one second makes Receive throw SocketException, which is the
                // outcome the test expects from a stopped listener.
                Assert.Throws<SocketException>(() => client.Receive(ref from));
            }
        }

        [Fact]
        public void ZXThread_echoes_each_datagram_and_hands_on_the_parsed_call_or_waiting_list()
        {
            int port = FreeUdpPort();
            ZXData call = null, wait = null;
            var gotCall = new ManualResetEventSlim();
            var gotWait = new ManualResetEventSlim();
            CBPickCallDataEventHandler onCall = d => { call = d; gotCall.Set(); };
            CBPickWaitDataEventHandler onWait = d => { wait = d; gotWait.Set(); };
            ZXThread.PickDataCallEventHandler += onCall;
            ZXThread.PickWaitDataEventHandler += onWait;
            try
            {
                ZXThread.Start(port);

                byte[] echo = SendUntilEchoed(port, "X,1,03,a012,W,综合业务,Y");
                Assert.True(gotCall.Wait(5000));
                // The call is expected to come back reordered and with the ticket number
                // upper-cased: from the fields 1,03,a012,W,<business> between the X and Y markers,
                // the listener produces 1,03,A012,<business>,W.
                Assert.Equal("1,03,A012,综合业务,W", call.ToString());
                // The echo is a whole 1024-byte buffer, so the text arrives padded with zero
                // bytes, which the next check trims before comparing.
                Assert.Equal(1024, echo.Length);
                Assert.Equal("X,1,03,a012,W,综合业务,Y", Gb2312.GetString(echo).TrimEnd('\0'));

                // In the waiting text, &nbsp separates the items of a row and &br starts a new
                // row. A001 and A002 therefore share the first row and A003 starts the second,
                // which gives the expected MaxCol of 2. Each item comes back with a trailing
                // space.
                SendUntilEchoed(port, "wd,A001&nbspA002&brA003,we");
                Assert.True(gotWait.Wait(5000));
                Assert.Equal(new[] { "A001 ", "A002 ", "A003 " }, wait.WaittingItems);
                Assert.Equal(2, wait.MaxCol);
            }
            finally
            {
                ZXThread.PickDataCallEventHandler -= onCall;
                ZXThread.PickWaitDataEventHandler -= onWait;
                ZXThread.Stop();
            }
            // Pause and Stop of the players stop the listener.
            AssertNoEcho(port);
        }

        [Fact]
        public void UDPListen_echoes_a_through_screen_datagram_and_hands_on_its_text()
        {
            int port = FreeUdpPort();
            string text = null;
            var got = new ManualResetEventSlim();
            UDPListen.PickDataEventHandler onData = o => { text = o as string; got.Set(); };
            UDPListen.pickDataEventHandler += onData;
            try
            {
                UDPListen.Start(port);

                byte[] echo = SendUntilEchoed(port, "D,张三,03,A012,x,W,综合业务,E");
                Assert.True(got.Wait(5000));
                // Only the bytes received are handed on, not the rest of the buffer.
                Assert.Equal("D,张三,03,A012,x,W,综合业务,E", text);
                // Unlike the event text, the echo is still the full 1024-byte buffer.
                Assert.Equal(1024, echo.Length);
                Assert.Equal("D,张三,03,A012,x,W,综合业务,E", Gb2312.GetString(echo).TrimEnd('\0'));
            }
            finally
            {
                UDPListen.pickDataEventHandler -= onData;
                UDPListen.Stop();
            }
            AssertNoEcho(port);
        }

        [Fact]
        public void A_listener_whose_port_is_taken_logs_why()
        {
            // The exception layout writes the full exception text, including its stack frames, so
            // the check can find each listener's class name in it.
            var log = new NLog.Targets.MemoryTarget { Layout = "${exception:format=tostring}" };
            // The rule catches Error and above from loggers named Player; ReconfigExistingLoggers
            // makes loggers that already exist pick up the new rule.
            var rule = new NLog.Config.LoggingRule("Player", NLog.LogLevel.Error, log);
            NLog.LogManager.Configuration.LoggingRules.Add(rule);
            NLog.LogManager.ReconfigExistingLoggers();
            // ExclusiveAddressUse keeps the listeners from sharing the held port, so both of their
            // binds fail.
            using (var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                holder.Bind(new IPEndPoint(IPAddress.Any, 0));
                int port = ((IPEndPoint)holder.LocalEndPoint).Port;
                try
                {
                    UDPListen.Start(port);
                    ZXThread.Start(port);
                    // Each listener's failed bind is logged with its stack.
                    Assert.True(SpinWait.SpinUntil(() => log.Logs.Any(l => l.Contains("UDPListen")) && log.Logs.Any(l => l.Contains("ZXThread")), 5000));
                }
                finally
                {
                    // Both listeners are stopped even though their start failed. The rule is then
                    // removed and the loggers reconfigured, so later tests no longer log into this
                    // memory target.
                    UDPListen.Stop();
                    ZXThread.Stop();
                    NLog.LogManager.Configuration.LoggingRules.Remove(rule);
                    NLog.LogManager.ReconfigExistingLoggers();
                }
            }
        }
    }
}
