/*
 * STAND-IN for the terminal service that runs beside Player.exe on a terminal (a host program that
 * is not part of this project). It does only what the player's code needs:
 * - it answers the Adapter on 127.0.0.1:6103, one request per connection (the request frame, this
 *   reply, the Adapter's Ack): resource path, server IP (-serverip, default this machine), device
 *   id, player code, web port, and weather, table and ad data from JSON files in the -data folder;
 *   every other request gets a plain Ack;
 * - it drives the player's local server on 127.0.0.1:6104: it pushes the program file given on its
 *   command line (LocalRequestSetProgram), sends the commands typed on its console, and sends each
 *   action the player reports (4101) back as RequestPlayProgramAction;
 * - it pushes what the service pushes to the player's hubs, on console commands, with data from a
 *   file: ad sync (4012, after which the player asks 4013), a data source (RequestAddDataSource: the
 *   source name and the file's text), queue calls (SetQueueSource) and data exchange
 *   (RequestSyncIoData), the last two the JSON of the model classes;
 * - with -player it writes the files the player reads from its folder: temp\player\local_name and
 *   programID, and the -data folder's RSS.xml as temp\list\RSS.xml and its backup
 *   temp\list\new\RSS.xml (at start and on the console command rss).
 * Usage: TerminalService.exe [program.xml] [-data DIR] [-resources DIR] [-serverip IP] [-webport N]
 *        [-deviceid ID] [-devicename NAME] [-playercode CODE] [-player DIR]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.NetWork;

namespace TerminalService
{
    internal static class Program
    {
        private const int ServicePort = 6103;
        private const int PlayerPort = 6104;

        private static readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "data", "." },
            { "resources", null },
            { "serverip", "127.0.0.1" },
            { "webport", "80" },
            { "deviceid", "TERMINAL-01" },
            { "devicename", "Terminal 01" },
            { "playercode", "000001" },
            { "player", null },
        };

        /// <summary>Console commands without an argument and the request each one sends.</summary>
        private static readonly Dictionary<string, SocketMessageTypeEnum> commands = new Dictionary<string, SocketMessageTypeEnum>
        {
            { "play", SocketMessageTypeEnum.PlayerPlay },
            { "pause", SocketMessageTypeEnum.PlayerPause },
            { "stop", SocketMessageTypeEnum.PlayerStop },
            { "start", SocketMessageTypeEnum.RequestPlayerStart },
            { "reset", SocketMessageTypeEnum.RequestPlayerReset },
            { "state", SocketMessageTypeEnum.GetPlayerState2 },
            { "status", SocketMessageTypeEnum.GetPlayerState },
            { "textstop", SocketMessageTypeEnum.LocalRequestProgramTextStop },
        };

        private static string programFile;

        private static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-');
                if (args[i].StartsWith("-") && options.ContainsKey(name) && i + 1 < args.Length)
                {
                    options[name] = args[++i];
                }
                else if (!args[i].StartsWith("-") && programFile == null)
                {
                    programFile = Path.GetFullPath(args[i]);
                }
                else
                {
                    Console.Error.WriteLine("usage: TerminalService.exe [program.xml] [-data DIR] [-resources DIR] [-serverip IP] [-webport N] [-deviceid ID] [-devicename NAME] [-playercode CODE] [-player DIR]");
                    return 1;
                }
            }
            string resources = options["resources"] ?? (programFile == null ? Environment.CurrentDirectory : Path.GetDirectoryName(programFile));
            options["resources"] = Path.GetFullPath(resources).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            WritePlayerFile("local_name", options["devicename"]);
            WriteRss();

            var listener = new TcpListener(IPAddress.Loopback, ServicePort);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            Console.WriteLine("serving 127.0.0.1:{0}; resources {1}", ServicePort, options["resources"]);

            if (programFile != null)
            {
                SetProgram(programFile, 10);
            }
            Console.WriteLine("commands: program FILE | text FILE | photo FILE | code CODE | ads | source NAME FILE | queue FILE | exchange FILE | rss | {0} | quit", string.Join(" | ", commands.Keys));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                SocketMessageTypeEnum type;
                if (words[0] == "quit")
                {
                    return 0;
                }
                else if (commands.TryGetValue(words[0], out type))
                {
                    SendToPlayer((int)type, null);
                }
                else if (words[0] == "program" && words.Length > 1)
                {
                    SetProgram(Path.GetFullPath(words[1]), 1);
                }
                else if (words[0] == "text" && words.Length > 1)
                {
                    SendToPlayer((int)SocketMessageTypeEnum.LocalRequestSetProgramText, File.ReadAllText(words[1]));
                }
                else if (words[0] == "photo" && words.Length > 1)
                {
                    SendToPlayer((int)SocketMessageTypeEnum.RequestWeiXinTaskLoading, null);
                    SendToPlayer((int)SocketMessageTypeEnum.RequestAddWeiXinTask, Path.GetFullPath(words[1]));
                }
                else if (words[0] == "code" && words.Length > 1)
                {
                    options["playercode"] = words[1];
                    SendToPlayer((int)SocketMessageTypeEnum.RequestPlayerCodeChanged, null);
                }
                else if (words[0] == "ads")
                {
                    SendToPlayer(4012, null);
                }
                else if (words[0] == "source" && words.Length > 1 && words[1].Contains(" "))
                {
                    string[] source = words[1].Split(new[] { ' ' }, 2);
                    SendToPlayer((int)SocketMessageTypeEnum.RequestAddDataSource, new List<string> { source[0], File.ReadAllText(source[1]) });
                }
                else if (words[0] == "queue" && words.Length > 1)
                {
                    SendToPlayer((int)SocketMessageTypeEnum.SetQueueSource, JToken.Parse(File.ReadAllText(words[1])));
                }
                else if (words[0] == "exchange" && words.Length > 1)
                {
                    SendToPlayer((int)SocketMessageTypeEnum.RequestSyncIoData, JToken.Parse(File.ReadAllText(words[1])));
                }
                else if (words[0] == "rss")
                {
                    WriteRss();
                }
                else if (words[0].Length > 0)
                {
                    Console.WriteLine("unknown command");
                }
            }
            // No console (input closed): go on serving.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Serve(TcpListener listener)
        {
            while (true)
            {
                Socket conn = listener.AcceptSocket();
                ThreadPool.QueueUserWorkItem(_ => Answer(conn));
            }
        }

        /// <summary>
        /// One Adapter request: its frame, the reply, its Ack. What follows from the request (the
        /// action sent back) is done only then, when the Adapter no longer waits.
        /// </summary>
        private static void Answer(Socket conn)
        {
            Action after = null;
            try
            {
                using (conn)
                {
                    conn.ReceiveTimeout = 60 * 1000;
                    KeyValuePair<int, byte[]> request = ReadFrame(conn);
                    Console.WriteLine("6103 <- {0} {1}", request.Key, Text(request.Value));
                    TCPSafeOperator.Send(conn, Reply(request.Key, request.Value, out after));
                    ReadFrame(conn);
                }
                if (after != null)
                {
                    after();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("6103: {0}", ex.Message);
            }
        }

        private static byte[] Reply(int type, byte[] payload, out Action after)
        {
            after = null;
            switch (type)
            {
                case 3001:
                    return MessageHelper.Pack(3002, options["resources"]);
                case 3003:
                    return MessageHelper.Pack(3004, programFile == null ? null : File.ReadAllText(programFile));
                case 3007:
                    return MessageHelper.Pack(3008, options["serverip"]);
                case 3009:
                    return MessageHelper.Pack(3010, options["resources"]);
                case 3011:
                    return MessageHelper.Pack(3012, options["playercode"]);
                case 3017:
                    return MessageHelper.Pack(3018, options["deviceid"]);
                case 3025:
                    return MessageHelper.Pack(3026, options["webport"]);
                case 4003:
                    return MessageHelper.Pack(4003, ReadData("weather", payload));
                case 4004:
                    return MessageHelper.Pack(4004, ReadData("current_weather", payload));
                case 4005:
                    return MessageHelper.Pack(4005, ReadData("table", payload));
                case 4013:
                    return MessageHelper.Pack(4013, ReadData("ads", null));
                case 4101:
                    ActionData action = MessageHelper.Unpack<ActionData>(payload);
                    after = () => SendToPlayer((int)SocketMessageTypeEnum.RequestPlayProgramAction, action);
                    break;
            }
            return MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck);
        }

        /// <summary>
        /// The JSON of DATA\name_key.json (key: the request's parameter), else of DATA\name.json;
        /// null (no payload) when neither is there.
        /// </summary>
        private static JToken ReadData(string name, byte[] payload)
        {
            JToken parameter = MessageHelper.Unpack<JToken>(payload);
            string key = parameter == null ? "" : parameter.ToString();
            var files = new List<string>();
            if (key.Length > 0 && key.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                files.Add(Path.Combine(options["data"], name + "_" + key + ".json"));
            }
            files.Add(Path.Combine(options["data"], name + ".json"));
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    return JToken.Parse(File.ReadAllText(file));
                }
            }
            return null;
        }

        /// <summary>Pushes a program file, trying for a while when the player is not listening yet.</summary>
        private static void SetProgram(string file, int tries)
        {
            string xml = File.ReadAllText(file);
            WritePlayerFile("programID", Path.GetFileNameWithoutExtension(file));
            for (int i = 0; i < tries; i++)
            {
                if (SendToPlayer((int)SocketMessageTypeEnum.LocalRequestSetProgram, xml))
                {
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>One command to the player's local server: the frame, its reply, then Ack ends the session.</summary>
        private static bool SendToPlayer(int type, object payload)
        {
            try
            {
                using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect(new IPEndPoint(IPAddress.Loopback, PlayerPort));
                    TCPSafeOperator.Send(client, MessageHelper.Pack(type, payload));
                    KeyValuePair<int, byte[]> reply = ReadFrame(client);
                    Console.WriteLine("6104 -> {0}, reply {1} {2}", type, reply.Key, Text(reply.Value));
                    TCPSafeOperator.Send(client, MessageHelper.Pack((int)SocketMessageTypeEnum.SocketMessageTypeAck));
                    client.Shutdown(SocketShutdown.Both);
                    return true;
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine("6104 -> {0}: {1}", type, ex.Message);
                return false;
            }
        }

        /// <summary>The files the player reads for its device name and program id (only with -player).</summary>
        private static void WritePlayerFile(string name, string text)
        {
            if (options["player"] != null)
            {
                string folder = Path.Combine(options["player"], "temp", "player");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, name), text);
            }
        }

        /// <summary>DATA\RSS.xml as the feeds the player's rss elements read, and their backup (only with -player).</summary>
        private static void WriteRss()
        {
            string file = Path.Combine(options["data"], "RSS.xml");
            if (options["player"] != null && File.Exists(file))
            {
                foreach (string folder in new[] { Path.Combine(options["player"], "temp", "list"), Path.Combine(options["player"], "temp", "list", "new") })
                {
                    Directory.CreateDirectory(folder);
                    File.Copy(file, Path.Combine(folder, "RSS.xml"), true);
                }
            }
        }

        private static KeyValuePair<int, byte[]> ReadFrame(Socket socket)
        {
            int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
            return new KeyValuePair<int, byte[]>(type, length > 0 ? TCPSafeOperator.Receive(socket, length) : null);
        }

        private static string Text(byte[] payload)
        {
            return payload == null ? "" : Encoding.UTF8.GetString(payload);
        }
    }
}
