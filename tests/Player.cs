using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Shearing.Tests
{
    // Runs the game the way the README does: the game server stand-in once per test run, and the
    // start (stubs/UnityPlayer) as a child process with a command script.
    public static class Player
    {
        static readonly object serverLock = new object();
        static readonly StringBuilder serverLog = new StringBuilder();
        static Process server;
        static int gatePort;
        static int verifyPort = 19000 + Environment.ProcessId % 500 * 40;

        static string Dir { get { return AppContext.BaseDirectory; } }

        // What the server printed: "<- route body" and "-> route code account reply" lines.
        public static string ServerLog
        {
            get { lock (serverLog) return serverLog.ToString(); }
        }

        public static int GatePort
        {
            get { EnsureServer(); return gatePort; }
        }

        static void EnsureServer()
        {
            lock (serverLock)
            {
                if (server != null)
                {
                    return;
                }
                var ready = new ManualResetEventSlim();
                var info = Start("GameServer.dll", null);
                info.Environment["GAME_SERVER_GATE_PORT"] = "0";
                info.Environment["GAME_SERVER_CONNECTOR_PORT"] = "0";
                server = Process.Start(info);
                server.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (serverLog) serverLog.AppendLine(e.Data);
                    if (e.Data.StartsWith("GameServer gate "))
                    {
                        string gate = e.Data.Split(' ')[2];
                        gatePort = int.Parse(gate.Substring(gate.LastIndexOf(':') + 1));
                        ready.Set();
                    }
                };
                server.BeginOutputReadLine();
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch { } };
                if (!ready.Wait(TimeSpan.FromSeconds(30)))
                {
                    throw new Exception("the game server stand-in did not start");
                }
            }
        }

        // Runs the start with the commands of script (one a line) and returns what it printed.
        // sid: the UC session id (Android sign-in); platform: Android or WindowsEditor;
        // gatePort: another game server's gate instead of the shared one.
        public static string Run(string script, string sid = null, string platform = "Android", string dataPath = null, int timeoutSeconds = 150, int gatePort = 0)
        {
            EnsureServer();
            var info = StartInfo(sid, platform, dataPath, gatePort, script);
            var output = new StringBuilder();
            using (Process p = Process.Start(info))
            {
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (!p.WaitForExit(timeoutSeconds * 1000))
                {
                    p.Kill(true);
                }
                p.WaitForExit();
            }
            lock (output) return output.ToString();
        }

        // The start in a folder of its own, pointed at the gate (the shared one unless gatePort is
        // given), with a verify service port of its own; script: a command file to run.
        public static ProcessStartInfo StartInfo(string sid, string platform = "Android", string dataPath = null, int gatePort = 0, string script = null)
        {
            EnsureServer();
            string work = Path.Combine(Path.GetTempPath(), "shearing-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string file = script == null ? null : Path.Combine(work, "script.txt");
            if (file != null)
            {
                File.WriteAllText(file, script);
            }
            var info = Start("UnityPlayer.dll", file);
            info.WorkingDirectory = work;
            info.Environment["SHEARING_SERVER_IP"] = "127.0.0.1";
            info.Environment["SHEARING_SERVER_PORT"] = (gatePort > 0 ? gatePort : Player.gatePort).ToString();
            info.Environment["UNITY_PLATFORM"] = platform;
            info.Environment["UNITY_DATA_PATH"] = dataPath ?? Path.Combine(work, "data");
            info.Environment["UC_SESSION_ID"] = sid ?? NewSid();
            info.Environment["UC_VERIFY_URL"] = "http://127.0.0.1:" + Interlocked.Increment(ref verifyPort) + "/cp/account.verifySession";
            return info;
        }

        // What the start printed from the nth echo of command ("> command") up to the next command.
        public static string After(string output, string command, int nth = 0)
        {
            int i = -1;
            for (int n = 0; n <= nth; n++)
            {
                i = output.IndexOf("> " + command + "\n", i + 1, StringComparison.Ordinal);
                Assert.True(i >= 0, command + " missing in\n" + output);
            }
            int end = output.IndexOf("\n> ", i + command.Length + 3, StringComparison.Ordinal);
            return end < 0 ? output.Substring(i) : output.Substring(i, end - i);
        }

        // A UC session id no player has yet: signing in with it makes a new player "uc_" + sid.
        public static string NewSid()
        {
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        // The server's replies to account ("-> route code account reply"), on route if one is given.
        public static string[] Replies(string account, string route = "")
        {
            string start = route.Length == 0 ? "-> " : "-> " + route + " ";
            return ServerLog.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(start) && l.Split(' ')[3] == account).ToArray();
        }

        static ProcessStartInfo Start(string dll, string arg)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = Dir };
            info.ArgumentList.Add(Path.Combine(Dir, dll));
            if (arg != null)
            {
                info.ArgumentList.Add(arg);
            }
            return info;
        }

        // A free port on this machine, where nothing listens.
        public static int DeadPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    // A game server stand-in of a test's own, for tests that stop and restart it.
    public sealed class OwnServer : IDisposable
    {
        public readonly int Port = Player.DeadPort();
        readonly StringBuilder log = new StringBuilder();
        Process process;

        public OwnServer()
        {
            Restart();
        }

        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        // Stops the running server, if any, and starts a fresh one; returns where its log starts.
        public int Restart()
        {
            Stop();
            int start = Log.Length;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
            info.Environment["GAME_SERVER_GATE_PORT"] = Port.ToString();
            info.Environment["GAME_SERVER_CONNECTOR_PORT"] = "0";
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            Assert.True(WaitFor("GameServer gate ", start), Log);
            return start;
        }

        public bool WaitFor(string text, int from)
        {
            for (int i = 0; i < 300; i++)
            {
                if (Log.IndexOf(text, from) >= 0) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
