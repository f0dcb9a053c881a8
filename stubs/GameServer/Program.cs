// Stand-in for the game's server: the gate and the connector on this machine, speaking the Pomelo protocol; the game logic is in Game*.cs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SimpleJson;

namespace GameServer
{
    public static class Program
    {
        public static string Host;
        public static int ConnectorPort;
        public static int Heartbeat;
        public static Game Game;
        public static readonly object GameLock = new object();

        // Settings: GAME_SERVER_HOST, GAME_SERVER_GATE_PORT, GAME_SERVER_CONNECTOR_PORT (0 = any free port), GAME_SERVER_SEED, GAME_SERVER_HEARTBEAT.
        public static void Main()
        {
            Host = Env("GAME_SERVER_HOST", "127.0.0.1");
            Heartbeat = int.Parse(Env("GAME_SERVER_HEARTBEAT", "10"));
            Game = new Game(Env("GAME_SERVER_SEED", Path.Combine(AppContext.BaseDirectory, "seed.json")));
            ConnectorPort = Listen(int.Parse(Env("GAME_SERVER_CONNECTOR_PORT", "3015")), false);
            int gatePort = Listen(int.Parse(Env("GAME_SERVER_GATE_PORT", "3014")), true);
            Console.WriteLine("GameServer gate " + Host + ":" + gatePort + " connector " + Host + ":" + ConnectorPort);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        // Starts listening and accepting on a background thread; gives the bound port.
        static int Listen(int port, bool gate)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(Host, out ip))
            {
                ip = Dns.GetHostAddresses(Host)[0];
            }
            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    c.NoDelay = true;
                    Thread r = new Thread(new Connection(c, gate).Run);
                    r.IsBackground = true;
                    r.Start();
                }
            });
            t.IsBackground = true;
            t.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        // The gate knows one route: where the connector is.
        public static JsonObject GateReply(string route)
        {
            JsonObject reply = new JsonObject();
            if (route != "gate.gateHandler.queryEntry")
            {
                reply["code"] = 500;
                return reply;
            }
            JsonObject result = new JsonObject();
            result["host"] = Host;
            result["port"] = ConnectorPort;
            reply["code"] = 200;
            reply["result"] = result;
            return reply;
        }
    }
}
