// Stands in for the Pomelo .NET client: TCP packages, handshake, heartbeats, requests, responses and pushes with JSON bodies.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJson;

namespace Pomelo.DotNetClient
{
    public enum NetWorkState
    {
        CLOSED,
        CONNECTING,
        CONNECTED,
        DISCONNECTED,
        DISCONNECTED_WITH_EXCEPTION,
        TIMEOUT,
        ERROR
    }

    /// <summary>
    /// This client has no notify call; the library's PomeloClient offers one for messages sent
    /// without expecting a reply.
    /// </summary>
    public class PomeloClient : IDisposable
    {
        public event Action<NetWorkState> NetWorkStateChangedEvent;

        readonly object sync = new object();
        readonly Dictionary<uint, Action<JsonObject>> replies = new Dictionary<uint, Action<JsonObject>>();
        readonly Dictionary<string, List<Action<JsonObject>>> handlers = new Dictionary<string, List<Action<JsonObject>>>();
        uint nextId = 1;
        Link link;

        // Opens a TCP link on a network thread; onConnected runs there once connected, a failure raises ERROR.
        public void initClient(string host, int port, Action onConnected)
        {
            Link old;
            Link l = new Link(this);
            lock (sync)
            {
                old = link;
                link = l;
            }
            if (old != null)
            {
                old.Close();
            }
            Raise(NetWorkState.CONNECTING);
            Thread t = new Thread(() => l.Run(host, port, onConnected));
            t.IsBackground = true;
            t.Name = "Pomelo " + host + ":" + port;
            t.Start();
        }

        // Sends the handshake; the callback gets the server's answer once it arrives.
        public bool connect(JsonObject user, Action<JsonObject> handshakeCallback)
        {
            Link l = link;
            return l != null && l.Handshake(user, handshakeCallback);
        }

        public void request(string route, JsonObject msg, Action<JsonObject> onReply)
        {
            Link l = link;
            if (l == null || l.State != ProtocolState.working)
            {
                Console.WriteLine("Pomelo: not connected, request dropped: " + route);
                return;
            }
            uint id;
            lock (sync)
            {
                id = nextId++;
                replies[id] = onReply;
            }
            List<byte> b = new List<byte>();
            // The request goes out with its route always as plain text and its body always as
            // JSON, whereas the Pomelo .NET client can send a route code from the handshake's
            // dictionary instead and encode the body with protobuf.
            b.Add((byte)((int)MessageType.MSG_REQUEST << 1));
            while (id >= 0x80)
            {
                b.Add((byte)(id | 0x80));
                id >>= 7;
            }
            b.Add((byte)id);
            byte[] r = Encoding.UTF8.GetBytes(route);
            b.Add((byte)r.Length);
            b.AddRange(r);
            b.AddRange(Encoding.UTF8.GetBytes(SimpleJson.SimpleJson.SerializeObject(msg ?? new JsonObject())));
            l.Send(PackageType.PKG_DATA, b.ToArray());
        }

        public void on(string eventName, Action<JsonObject> handler)
        {
            lock (sync)
            {
                if (!handlers.ContainsKey(eventName))
                {
                    handlers[eventName] = new List<Action<JsonObject>>();
                }
                handlers[eventName].Add(handler);
            }
        }

        public void disconnectInitialtively()
        {
            Link l = link;
            if (l != null && l.Close())
            {
                Raise(NetWorkState.DISCONNECTED);
            }
        }

        public void Dispose()
        {
            Link l = link;
            if (l != null)
            {
                l.Close();
            }
            lock (sync)
            {
                handlers.Clear();
                replies.Clear();
            }
        }

        void Raise(NetWorkState state)
        {
            Action<NetWorkState> ev = NetWorkStateChangedEvent;
            if (ev != null)
            {
                Call(() => ev(state));
            }
        }

        static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Console.WriteLine("Pomelo: callback failed: " + e);
            }
        }

        void Dispatch(byte[] body)
        {
            // The flag's lowest bit is ignored, so any route is read as length-prefixed text and
            // any body as JSON, whereas the library decodes compressed route codes and protobuf
            // bodies as the handshake set them up.
            MessageType type = (MessageType)((body[0] >> 1) & 7);
            int offset = 1;
            uint id = 0;
            if (type == MessageType.MSG_REQUEST || type == MessageType.MSG_RESPONSE)
            {
                int n;
                id = Pomelo.Protobuf.Decoder.decodeUInt32(offset, body, out n);
                offset += n;
            }
            string route = null;
            if (type != MessageType.MSG_RESPONSE)
            {
                int n = body[offset];
                route = Encoding.UTF8.GetString(body, offset + 1, n);
                offset += 1 + n;
            }
            JsonObject msg = SimpleJson.SimpleJson.DeserializeObject(Encoding.UTF8.GetString(body, offset, body.Length - offset)) as JsonObject;
            Action<JsonObject>[] targets = new Action<JsonObject>[0];
            lock (sync)
            {
                Action<JsonObject> cb;
                if (type == MessageType.MSG_RESPONSE && replies.TryGetValue(id, out cb))
                {
                    replies.Remove(id);
                    targets = new Action<JsonObject>[] { cb };
                }
                else if (type == MessageType.MSG_PUSH && handlers.ContainsKey(route))
                {
                    targets = handlers[route].ToArray();
                }
            }
            foreach (Action<JsonObject> t in targets)
            {
                Call(() => t(msg));
            }
        }

        // One TCP link; initClient replaces it, and a replaced or closed link raises nothing more.
        class Link
        {
            readonly PomeloClient client;
            readonly object writeLock = new object();
            TcpClient tcp = new TcpClient();
            NetworkStream stream;
            Timer timer;
            Action<JsonObject> handshakeCallback;
            long lastReceived;
            int heartbeat;
            public volatile ProtocolState State = ProtocolState.start;

            public Link(PomeloClient client)
            {
                this.client = client;
            }

            public void Run(string host, int port, Action onConnected)
            {
                try
                {
                    if (!tcp.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(10)))
                    {
                        throw new TimeoutException("connect timed out");
                    }
                    stream = tcp.GetStream();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Pomelo: connect to " + host + ":" + port + " failed: " + (e.InnerException ?? e).Message);
                    Fail(NetWorkState.ERROR);
                    return;
                }
                if (State == ProtocolState.closed)
                {
                    return;
                }
                client.Raise(NetWorkState.CONNECTED);
                Call(onConnected);
                try
                {
                    byte[] head = new byte[4];
                    while (ReadFull(head))
                    {
                        byte[] body = new byte[(head[1] << 16) | (head[2] << 8) | head[3]];
                        if (!ReadFull(body))
                        {
                            break;
                        }
                        Interlocked.Exchange(ref lastReceived, Environment.TickCount64);
                        Handle((PackageType)head[0], body);
                    }
                }
                catch (Exception e)
                {
                    if (State != ProtocolState.closed)
                    {
                        Console.WriteLine("Pomelo: link failed: " + e.Message);
                    }
                }
                // The server went away without a kick: the game treats it as a lost link and reconnects.
                Fail(NetWorkState.DISCONNECTED_WITH_EXCEPTION);
            }

            bool ReadFull(byte[] buf)
            {
                return stream.ReadAtLeast(buf, buf.Length, false) == buf.Length;
            }

            void Handle(PackageType type, byte[] body)
            {
                if (type == PackageType.PKG_HANDSHAKE)
                {
                    JsonObject msg = SimpleJson.SimpleJson.DeserializeObject(Encoding.UTF8.GetString(body)) as JsonObject;
                    if (msg == null || !msg.ContainsKey("code") || Convert.ToInt32(msg["code"]) != 200)
                    {
                        Console.WriteLine("Pomelo: handshake refused: " + msg);
                        Fail(NetWorkState.ERROR);
                        return;
                    }
                    // Only the heartbeat is taken from sys; the library also loads the route
                    // dictionary and protobuf schemas the server sends there.
                    object sys;
                    if (msg.TryGetValue("sys", out sys) && sys is JsonObject && ((JsonObject)sys).ContainsKey("heartbeat"))
                    {
                        heartbeat = Convert.ToInt32(((JsonObject)sys)["heartbeat"]);
                    }
                    Send(PackageType.PKG_HANDSHAKE_ACK, new byte[0]);
                    State = ProtocolState.working;
                    if (heartbeat > 0)
                    {
                        timer = new Timer(Beat, null, heartbeat * 1000, heartbeat * 1000);
                    }
                    if (handshakeCallback != null)
                    {
                        Call(() => handshakeCallback(msg));
                    }
                }
                else if (type == PackageType.PKG_DATA)
                {
                    client.Dispatch(body);
                }
                else if (type == PackageType.PKG_KICK)
                {
                    Fail(NetWorkState.DISCONNECTED);
                }
            }

            // Each interval: a heartbeat, or TIMEOUT when nothing came for two intervals.
            void Beat(object unused)
            {
                if (State == ProtocolState.closed)
                {
                    timer.Dispose();
                }
                else if (Environment.TickCount64 - Interlocked.Read(ref lastReceived) > 2000L * heartbeat)
                {
                    Fail(NetWorkState.TIMEOUT);
                }
                else
                {
                    Send(PackageType.PKG_HEARTBEAT, new byte[0]);
                }
            }

            public bool Handshake(JsonObject user, Action<JsonObject> callback)
            {
                if (stream == null || State != ProtocolState.start)
                {
                    return false;
                }
                handshakeCallback = callback;
                State = ProtocolState.handshaking;
                JsonObject sys = new JsonObject();
                sys["type"] = "unity-socket";
                sys["version"] = "0.3.0";
                JsonObject hs = new JsonObject();
                hs["sys"] = sys;
                hs["user"] = user;
                Send(PackageType.PKG_HANDSHAKE, Encoding.UTF8.GetBytes(hs.ToString()));
                return true;
            }

            // A failed write closes the socket, so the read loop reports the loss.
            public void Send(PackageType type, byte[] body)
            {
                byte[] pkg = new byte[4 + body.Length];
                pkg[0] = (byte)type;
                pkg[1] = (byte)(body.Length >> 16);
                pkg[2] = (byte)(body.Length >> 8);
                pkg[3] = (byte)body.Length;
                Buffer.BlockCopy(body, 0, pkg, 4, body.Length);
                lock (writeLock)
                {
                    try
                    {
                        if (State != ProtocolState.closed)
                        {
                            stream.Write(pkg, 0, pkg.Length);
                        }
                    }
                    catch (Exception)
                    {
                        tcp.Close();
                    }
                }
            }

            void Fail(NetWorkState state)
            {
                if (Close())
                {
                    client.Raise(state);
                }
            }

            // True only for the call that closed it.
            public bool Close()
            {
                lock (writeLock)
                {
                    if (State == ProtocolState.closed)
                    {
                        return false;
                    }
                    State = ProtocolState.closed;
                }
                if (timer != null)
                {
                    timer.Dispose();
                }
                tcp.Close();
                return true;
            }
        }
    }
}
