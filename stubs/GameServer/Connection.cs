// Stand-in for the game's server: one client link on the gate or the connector (handshake, heartbeats, requests, pushes).
using System;
using System.Net.Sockets;
using System.Threading;
using Pomelo.DotNetClient;
using SimpleJson;

namespace GameServer
{
    public partial class Connection
    {
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly bool gate;
        readonly object writeLock = new object();
        Timer watchdog;
        long lastReceived = Environment.TickCount64;
        volatile bool open = true;
        public string Who;   // the account bound to this link, for the log

        public Connection(TcpClient tcp, bool gate)
        {
            this.tcp = tcp;
            this.gate = gate;
            stream = tcp.GetStream();
        }

        public bool IsOpen
        {
            get { return open; }
        }

        public void Push(string route, JsonObject body)
        {
            Send(Protocol.Encode(MessageType.MSG_PUSH, 0, route, body));
        }

        // Reads packages until the link ends; requests are answered on this thread.
        public void Run()
        {
            int hb = Program.Heartbeat;
            if (hb > 0)
            {
                watchdog = new Timer(Watch, null, hb * 1000, hb * 1000);
            }
            try
            {
                PackageType type;
                byte[] body;
                while (open && Protocol.Read(stream, out type, out body))
                {
                    Interlocked.Exchange(ref lastReceived, Environment.TickCount64);
                    if (type == PackageType.PKG_HANDSHAKE)
                    {
                        JsonObject sys = new JsonObject();
                        sys["heartbeat"] = hb;
                        JsonObject reply = new JsonObject();
                        reply["code"] = 200;
                        reply["sys"] = sys;
                        Send(Protocol.Package(PackageType.PKG_HANDSHAKE, Protocol.Json(reply)));
                    }
                    else if (type == PackageType.PKG_HEARTBEAT)
                    {
                        Send(Protocol.Package(PackageType.PKG_HEARTBEAT, new byte[0]));
                    }
                    else if (type == PackageType.PKG_DATA)
                    {
                        Request(body);
                    }
                }
            }
            catch (Exception e)
            {
                if (open)
                {
                    Console.WriteLine("link error: " + e.Message);
                }
            }
            Close();
        }

        // A client silent for more than three heartbeat intervals is dropped.
        void Watch(object unused)
        {
            if (Environment.TickCount64 - Interlocked.Read(ref lastReceived) > 3000L * Program.Heartbeat)
            {
                Close();
            }
        }

        void Request(byte[] body)
        {
            MessageType type;
            uint id;
            string route;
            JsonObject msg;
            Protocol.Decode(body, out type, out id, out route, out msg);
            Console.WriteLine("<- " + route + " " + msg);
            JsonObject reply = null;
            try
            {
                if (gate)
                {
                    reply = Program.GateReply(route);
                }
                else
                {
                    lock (Program.GameLock)
                    {
                        reply = Program.Game.Handle(this, route, msg, later => Answer(type, id, route, later));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error in " + route + ": " + e);
            }
            if (reply != Game.Held)
            {
                Answer(type, id, route, reply);
            }
        }

        // Logs and sends a reply: at once, or later for a request whose reply was held.
        void Answer(MessageType type, uint id, string route, JsonObject reply)
        {
            if (reply == null)
            {
                reply = new JsonObject();
                reply["code"] = 500;
            }
            object code;
            reply.TryGetValue("code", out code);
            Console.WriteLine("-> " + route + " " + code + " " + Who + " " + reply);
            if (type == MessageType.MSG_REQUEST)
            {
                Send(Protocol.Encode(MessageType.MSG_RESPONSE, id, null, reply));
            }
        }

        // A failed write closes the socket, so the read loop ends the link.
        void Send(byte[] pkg)
        {
            lock (writeLock)
            {
                if (!open)
                {
                    return;
                }
                try
                {
                    stream.Write(pkg, 0, pkg.Length);
                }
                catch (Exception)
                {
                    tcp.Close();
                }
            }
        }

        void Close()
        {
            lock (writeLock)
            {
                if (!open)
                {
                    return;
                }
                open = false;
            }
            if (watchdog != null)
            {
                watchdog.Dispose();
            }
            tcp.Close();
            if (!gate)
            {
                lock (Program.GameLock)
                {
                    Program.Game.Closed(this);
                }
            }
        }
    }
}
