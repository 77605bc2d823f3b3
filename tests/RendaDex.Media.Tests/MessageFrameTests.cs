/*
 * Checks the framing of local socket messages. MessageHelper.Pack writes an 8-byte big-endian
 * header, the message type and then the payload length, followed by the serialized payload. Unpack
 * turns that payload back into a string, bool, string list, ActionData or ElementStatus list. Each
 * frame goes through a real loopback TCP pair and is read back with TCPSafeOperator.Receive. The
 * frame is sent in two pieces split inside the header, so the reads must reassemble partial data.
 * A frame with no payload has length zero and a null payload, which unpacks to the type's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.NetWork;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class MessageFrameTests
    {
        // Sends the bytes over a loopback connection (in two pieces, then closes) and reads one
        // frame the way LocalServer.Session does: type, length, then the payload when length > 0.
        private static KeyValuePair<int, byte[]> SendAndRead(byte[] frame, out Socket conn)
        {
            // Port 0 lets the system pick a free port, which LocalEndpoint then reports for the
            // Connect call.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            // Connect has already completed against the listen backlog, so the same thread can
            // accept without blocking; only this one connection is needed, so the listener stops
            // right after.
            conn = listener.AcceptSocket();
            listener.Stop();
            var sender = new Thread(() =>
            {
                // The first piece ends two bytes into the length field, and the pause makes it
                // arrive alone, so the second 4-byte Receive must wait for the rest rather than
                // return a short buffer.
                TCPSafeOperator.Send(client, frame.Take(6).ToArray());
                Thread.Sleep(100);
                TCPSafeOperator.Send(client, frame.Skip(6).ToArray());
                // Shutting down and closing ends the stream, which the zero-payload test relies on
                // when its extra read fails.
                client.Shutdown(SocketShutdown.Both);
                client.Close();
            });
            sender.Start();

            byte[] buf = TCPSafeOperator.Receive(conn, 4);
            // NetworkToHostOrder turns the big-endian header into a host value, e.g. bytes 00 00
            // 0C 2F become 3119.
            int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
            buf = TCPSafeOperator.Receive(conn, 4);
            long count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
            // A zero length skips the payload read and leaves buf null; the empty-frame test
            // checks that null.
            buf = count > 0 ? TCPSafeOperator.Receive(conn, count) : null;
            // Joining waits until the client side is closed before the caller inspects the
            // connection.
            sender.Join();
            return new KeyValuePair<int, byte[]>(type, buf);
        }

        /// <summary>
        /// For callers that never need the server-side socket; it is closed once the frame is read.
        /// </summary>
        private static KeyValuePair<int, byte[]> SendAndRead(byte[] frame)
        {
            Socket conn;
            var read = SendAndRead(frame, out conn);
            conn.Close();
            return read;
        }

        [Fact]
        public void Frames_carry_a_big_endian_header_and_each_payload_kind_back()
        {
            byte[] frame = MessageHelper.Pack((int)SocketMessageTypeEnum.LocalRequestSetProgram, "<节目/>");
            Assert.Equal(new byte[] { 0, 0, 0x0C, 0x2F }, frame.Take(4));
            // The length field, rebuilt from header bytes 4 to 7 in big-endian order, must equal
            // every byte after the 8-byte header, so it counts encoded payload bytes even for the
            // non-ASCII text.
            Assert.Equal(frame.Length - 8, (frame[4] << 24) | (frame[5] << 16) | (frame[6] << 8) | frame[7]);
            var read = SendAndRead(frame);
            Assert.Equal(3119, read.Key);
            Assert.Equal("<节目/>", MessageHelper.Unpack<string>(read.Value));

            Assert.True(MessageHelper.Unpack<bool>(SendAndRead(MessageHelper.Pack(3, true)).Value));
            var sources = MessageHelper.Unpack<List<string>>(SendAndRead(MessageHelper.Pack(3135, new List<string> { "map:1", "data" })).Value);
            Assert.Equal(new[] { "map:1", "data" }, sources);

            var action = new ActionData();
            action["action"] = "change";
            action["contentId"] = "7";
            ActionData back = MessageHelper.Unpack<ActionData>(SendAndRead(MessageHelper.Pack(3129, action)).Value);
            Assert.Equal("change", back["action"]);
            Assert.Equal("7", back["contentId"]);
        }

        [Fact]
        public void The_player_state_frame_carries_each_elements_item_states_back()
        {
            // LocalServer answers GetPlayerState with the players' ElementStatus list.
            var clock = new ElementStatus { ID = "clock", Typename = "worldclock" };
            clock.ProgramChildNodeAttrs.Add(new ElementItemStatus { ID = "1", Src = "images/1.jpg", Status = "PLAYING" });
            clock.ProgramChildNodeAttrs.Add(new ElementItemStatus { ID = "2", Src = "欢迎", Status = "WAITING" });
            var states = new List<ElementStatus> { clock, new ElementStatus { ID = "ad", Typename = "adarea" } };

            var read = SendAndRead(MessageHelper.Pack((int)SocketMessageTypeEnum.GetPlayerStateSuccess, states));
            Assert.Equal(3132, read.Key);
            var back = MessageHelper.Unpack<List<ElementStatus>>(read.Value);
            Assert.Equal(new[] { "clock:worldclock", "ad:adarea" }, back.Select(s => s.ID + ":" + s.Typename));
            Assert.Equal(new[] { "1|images/1.jpg|PLAYING", "2|欢迎|WAITING" }, back[0].ProgramChildNodeAttrs.Select(i => i.ID + "|" + i.Src + "|" + i.Status));
            // An element with no item states comes back with an empty list, not null.
            Assert.Empty(back[1].ProgramChildNodeAttrs);
        }

        [Fact]
        public void A_frame_without_payload_has_length_zero_and_unpacks_to_the_default()
        {
            // With only a type, Pack gives the 8 header bytes alone: type 1 in big-endian order
            // and a length of 0.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0 }, MessageHelper.Pack(1));
            // A null payload packs to exactly the same bytes as no payload.
            Assert.Equal(MessageHelper.Pack(3001), MessageHelper.Pack(3001, null));
            Socket conn;
            var read = SendAndRead(MessageHelper.Pack(1), out conn);
            Assert.Equal(1, read.Key);
            Assert.Null(read.Value);
            Assert.Null(MessageHelper.Unpack<string>(read.Value));
            // An empty byte array also unpacks to the default value, here false.
            Assert.False(MessageHelper.Unpack<bool>(new byte[0]));
            // The sender has closed: a further read fails instead of returning short.
            Assert.Throws<SocketException>(() => TCPSafeOperator.Receive(conn, 4));
            conn.Close();
        }
    }
}
