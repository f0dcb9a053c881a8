/*
 * Tests the game's service components in the test process: the byte cache, the message timer, the
 * raw socket link, the Pomelo message manager and its connection, network-state handling, quit
 * handling, click waits, the debris tip, serial tasks and the GPS test path. A module initializer
 * sets the server address variables before Constant is first read, so the socket tests talk to a
 * loopback port. Private fields and methods are reached through reflection or ComponentKit. Time
 * is advanced by hand with PlayerLoop.RunFrame, ComponentKit.Run or TaskHelper.Update. Both
 * classes sit in the "Engine" collection, so xUnit runs them one after another while they share
 * singletons and statics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shearing.NetWorkSystem;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Constant.IP / Constant.port are read once, at type init, from the settings. Before any test
    // touches Constant, a run that does not give them points them at this machine, on a port no one
    // listens on, so SocketConnection's test can listen there (the start's children get their own).
    static class ServerAddressSetting
    {
        /// <summary>
        /// A module initializer runs once when the test assembly loads, before any other code in
        /// it, which is what lets it set the variables ahead of Constant's static initialization.
        /// </summary>
        [ModuleInitializer]
        internal static void PointAtThisMachine()
        {
            // Each variable is filled in only if it is missing, so values given by the run are
            // kept.
            if (Environment.GetEnvironmentVariable("SHEARING_SERVER_IP") == null)
                Environment.SetEnvironmentVariable("SHEARING_SERVER_IP", "127.0.0.1");
            if (Environment.GetEnvironmentVariable("SHEARING_SERVER_PORT") == null)
            {
                // Binding to port 0 lets the operating system pick a free port. Only the number is
                // kept, and the listener is stopped at once so the socket test can listen on that
                // port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Environment.SetEnvironmentVariable("SHEARING_SERVER_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
                free.Stop();
            }
        }
    }

    [Collection("Engine")]
    public class ServiceComponentTests
    {
        [Fact]
        public void CacheStoresEntriesAndReadsThemBack()
        {
            // Cache callbacks can arrive on another thread. The save and load helpers below turn
            // them into blocking calls with a 2 s limit each.
            CacheUtility cache = CacheUtility.Instance();
            // The second payload holds 0 and 255, so raw bytes must survive and not only UTF-8
            // text.
            byte[] first = Encoding.UTF8.GetBytes("第一块建筑的劈分数据"), second = { 1, 2, 3, 4, 5, 0, 255 };
            // Returns false both on a timeout and when the cache reports false.
            Func<byte[], string[], bool> save = (data, args) =>
            {
                var written = new TaskCompletionSource<bool>();
                cache.SaveToCache(ok => written.TrySetResult(ok), data, args);
                return written.Task.Wait(2000) && written.Task.Result;
            };
            Func<string[], byte[]> load = args =>
            {
                var read = new TaskCompletionSource<byte[]>();
                // The callback's bytes are copied before they are handed back. A null answer stays
                // null.
                cache.LoadFromCache(data => read.TrySetResult(data == null ? null : (byte[])data.Clone()), args);
                Assert.True(read.Task.Wait(2000), "no read callback");
                return read.Task.Result;
            };
            // Keys are made of parts. Entries that share their first parts but differ in the last
            // one are stored and read apart.
            Assert.True(save(first, new[] { "ComponentTests", "tile", "1" }));
            Assert.True(save(second, new[] { "ComponentTests", "tile", "2" }));
            Assert.Equal(first, load(new[] { "ComponentTests", "tile", "1" }));
            Assert.Equal(second, load(new[] { "ComponentTests", "tile", "2" }));
            // A key that was never saved reads back as null instead of failing.
            Assert.Null(load(new[] { "ComponentTests", "tile", "3" }));
            // The first key part names the file under temporaryCachePath that holds the entries.
            Assert.True(System.IO.File.Exists(Application.temporaryCachePath + "/ComponentTests"));
            // the index is on disk at once, for the next launch
            string tile = Guid.NewGuid().ToString("N");
            // A fresh Guid part makes sure the index line checked below comes from this save, not
            // from an earlier run.
            Assert.True(save(second, new[] { "ComponentTests", "tile", tile }));
            // An index line is the key parts joined with no separator, a space, the cache file
            // path and a trailing space.
            Assert.Contains("ComponentTeststile" + tile + " " + Application.temporaryCachePath + "/ComponentTests ", System.IO.File.ReadAllText(Application.persistentDataPath + "/CacheDic"));
        }

        [Fact]
        public void TimerRunsOnceAfterItsTimeUnlessDeleted()
        {
            var fired = new List<string>();
            var clock = Stopwatch.StartNew();
            long at = 0;
            MessageTimer timer = MessageTimer.Instance();
            // The kept callback records the elapsed milliseconds when it fires, for the range
            // check below.
            timer.RegisterTimer(() => { lock (fired) fired.Add("kept"); at = clock.ElapsedMilliseconds; }, 300);
            // RegisterTimer returns an id, and DeleteTimer takes that id.
            int deleted = timer.RegisterTimer(() => { lock (fired) fired.Add("deleted"); }, 300);
            timer.DeleteTimer(deleted);
            // 800 ms is well past the 300 ms due time, so any callback that was going to fire has
            // fired.
            Thread.Sleep(800);
            lock (fired) Assert.Equal(new[] { "kept" }, fired);
            // The window from 290 to 700 ms allows for the timer's step and thread scheduling, yet
            // still fails a callback that fires early or very late.
            Assert.InRange(at, 290, 700);
        }

        [Fact]
        public void TimersGoOnAfterATimeoutDeletesAnotherOrThrows()
        {
            var fired = new List<string>();
            MessageTimer timer = MessageTimer.Instance();
            int a = 0, b = 0;
            // registered under the timer's lock, the two fall due in the same step and each deletes the other
            lock (typeof(MessageTimer).GetField("lockObj", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                // Whichever callback runs first deletes the other, so exactly one of "a" and "b"
                // may be recorded. A delete made inside a timeout must stop a timer that is due in
                // the same step.
                a = timer.RegisterTimer(() => { lock (fired) fired.Add("a"); timer.DeleteTimer(b); }, 100);
                b = timer.RegisterTimer(() => { lock (fired) fired.Add("b"); timer.DeleteTimer(a); }, 100);
            }
            // This timeout throws. The "later" timer must still fire, so an exception must not
            // stop the timer loop.
            timer.RegisterTimer(() => { throw new InvalidOperationException("timeout failed"); }, 200);
            timer.RegisterTimer(() => { lock (fired) fired.Add("later"); }, 400);
            Thread.Sleep(900);
            lock (fired) Assert.Equal(2, fired.Count);
            // Which of the pair runs first is not fixed, so either one is accepted.
            Assert.Contains(fired[0], new[] { "a", "b" });
            Assert.Equal("later", fired[1]);
        }

        [Fact]
        public void SocketSendsHeldMessagesInOrderAndLogsWhatItReceives()
        {
            // The test listens on Constant.IP, so it refuses to run against an address that is not
            // loopback.
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(Constant.IP)), "SHEARING_SERVER_IP is not this machine: " + Constant.IP);
            // The listener is up before the connection exists, so the connection's first attempt
            // can succeed.
            var listener = new TcpListener(IPAddress.Parse(Constant.IP), Constant.port);
            listener.Start();
            using (var log = new ComponentLogCapture())
            {
                SocketConnection connection = SocketConnection.Instance();
                // Both sends happen before the accept. The link must hold them and write them in
                // order, with no separator between the JSON texts.
                connection.Send("{\"route\":\"first\"}");
                connection.Send("{\"route\":\"second\"}");
                var accept = listener.AcceptSocketAsync();
                Assert.True(accept.Wait(2000), "no connection");
                // Stopping the listener only stops new accepts. The accepted socket stays open.
                listener.Stop();
                Socket server = accept.Result;
                // With a receive timeout, a stalled read throws after 2 s instead of hanging the
                // read loop.
                server.ReceiveTimeout = 2000;
                string expected = "{\"route\":\"first\"}{\"route\":\"second\"}", got = "";
                var buffer = new byte[256];
                while (got.Length < expected.Length) got += Encoding.UTF8.GetString(buffer, 0, server.Receive(buffer));
                Assert.Equal(expected, got);
                server.Send(Encoding.UTF8.GetBytes("{\"code\":200}"));
                // Received text is logged after a fixed prefix. The test waits for that log line
                // to confirm the reply was read.
                Assert.True(log.WaitFor("conn接收到的信息：{\"code\":200}", 2000), log.Text);
                // the server closes the link: receiving stops instead of reading nothing again and again
                server.Close();
                // A prefix followed directly by a newline would be an empty read being logged.
                // None may appear within 1 s of the close.
                Assert.False(log.WaitFor("conn接收到的信息：" + Environment.NewLine, 1000), log.Text);
            }
        }

        [Fact]
        public void SocketThatCannotConnectHoldsItsMessages()
        {
            using (var log = new ComponentLogCapture())
            {
                // nothing listens at Constant.port outside the test above
                var connection = (SocketConnection)Activator.CreateInstance(typeof(SocketConnection), true);
                // The connection comes from the non-public constructor, so it is a new object and
                // not the shared instance. Sending makes it try to connect, and the failed attempt
                // is logged as a SocketException.
                connection.Send("{\"route\":\"held\"}");
                Assert.True(log.WaitFor("SocketException", 2000), log.Text);
                // The short pause lets the failed connect finish updating the fields before they
                // are read.
                Thread.Sleep(200);
                Assert.False(ComponentKit.Get<bool>(connection, "isConnected"));
                // The unsent message stays in the private messages list.
                Assert.Equal(new[] { "{\"route\":\"held\"}" }, ComponentKit.Get<List<string>>(connection, "messages"));
            }
        }

        [Fact]
        public void RepliesThatLoseTheSessionTogetherSignInAgainOnce()
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
            GameInfo info = GameInfo.Instance();
            string sid = info.uc_sid;
            // While the link is down, messages wait in the connection's m_waitingMessages queue.
            // Counting LOGIN_UC entries there counts sign-in attempts.
            object connection = typeof(MessageManager).GetField("m_pomeloConnection", any).GetValue(MessageManager.Instance());
            var waiting = (List<KeyValuePair<PomeloMsg, Action<JsonObject>>>)typeof(PomeloConnection).GetField("m_waitingMessages", any).GetValue(connection);
            string route = MessageType.LOGIN_UC.GetMessageType();
            Func<int> logins = () => { lock (waiting) return waiting.Count(m => m.Key.GetMethodName() == route); };
            // Queues count fake replies with the given code for GET_OBJECT_INFO, waits 400 ms and
            // then runs a single Update, so all the replies are handled in the same loop.
            Action<int, int> lose = (code, count) =>
            {
                for (int i = 0; i < count; i++)
                    MessageManager.Instance().SendMessageForTest(MessageType.GET_OBJECT_INFO, code, new List<JsonObject>(), (c, l) => { });
                Thread.Sleep(400);
                MessageManager.Instance().Update();
            };
            try
            {
                info.uc_sid = "t-session-lost";
                int before = logins();
                // Three replies with code 2 in one loop must lead to one sign-in, not three.
                lose(2, 3);
                Assert.Equal(before + 1, logins());
                // A single reply with code 700 also leads to a sign-in.
                lose(700, 1);
                Assert.Equal(before + 2, logins());
            }
            finally
            {
                // The saved sid is restored and the queued sign-ins are removed, so later tests
                // that count the queue start from what they expect.
                info.uc_sid = sid;
                lock (waiting) waiting.RemoveAll(m => m.Key.GetMethodName() == route);
            }
        }

        [Fact]
        public void AMessageThatCannotBeBuiltAnswersFailedInTheNextLoop()
        {
            // Deferred work goes through this helper and runs only when Update is called.
            var tasks = new TaskHelper(null);
            var got = new List<int>();
            // The extra argument "one too many" makes the message impossible to build.
            MessageManager.Instance().SendMessage(MessageType.GET_OBJECT_INFO, (code, list) => got.Add(code), "one too many");
            // The failure is not reported during SendMessage itself.
            Assert.Empty(got);
            tasks.Update();
            // One Update reports it exactly once, with RECEIVE_FAILED.
            Assert.Equal(new[] { ResultCode.RECEIVE_FAILED }, got);
        }

        [Fact]
        public void MessagesBuiltAgainAfterReleaseHaveAWorkingConnection()
        {
            // After Release, Instance builds a new manager. Its connection must be the object held
            // in PomeloConnection.instance.
            MessageManager.Instance().Release();
            var connection = ComponentKit.Get<PomeloConnection>(MessageManager.Instance(), "m_pomeloConnection");
            Assert.Same(connection, PomeloConnection.instance);
            // Constructing another PomeloConnection must not replace the instance that is already
            // set.
            new PomeloConnection();
            Assert.Same(connection, PomeloConnection.instance);
            connection.interrupt();
        }

        [Fact]
        public void TheSameMessageSentTwiceBeforeTheLinkIsUpIsQueuedTwice()
        {
            var connection = ComponentKit.Get<PomeloConnection>(MessageManager.Instance(), "m_pomeloConnection");
            var message = new PomeloMsg(MessageType.GET_OBJECT_INFO);
            // The same PomeloMsg object is sent twice before any link is up. The queue must keep
            // both entries, not merge them.
            connection.Send(message, reply => { });
            connection.Send(message, reply => { });
            var waiting = ComponentKit.Get<List<KeyValuePair<PomeloMsg, Action<JsonObject>>>>(connection, "m_waitingMessages");
            lock (waiting)
            {
                Assert.Equal(2, waiting.Count(m => m.Key == message));
                // Both entries are removed under the list's lock, so later tests that count the
                // queue are not affected.
                waiting.RemoveAll(m => m.Key == message);
            }
        }

        [Fact]
        public void AConnectResultRemovesTheConnectingPage()
        {
            var tasks = new TaskHelper(null);
            // A null connection is enough here, because only the private callback is called.
            var manager = new NetWorkStateManager(null);
            var page = new GameObject("ComponentTests.ConnectingPage");
            ComponentKit.Set(manager, "connectingPage", page);
            // A false result, meaning a failed connect, must also remove the connecting page.
            typeof(NetWorkStateManager).GetMethod("ConnectServiceCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { false });
            // Update runs the deferred removal, and the frame lets the destroy take effect.
            tasks.Update();
            PlayerLoop.RunFrame(0.01f);
            // The comparison goes through UnityEngine.Object's equality, which treats a destroyed
            // object as null.
            Assert.True(page == null);
        }

    }

    [Collection("Engine")]
    public class UncalledMethodComponentTests
    {
        [Fact]
        public void QuitFirstShowsAToastThenQuits()
        {
            var go = new GameObject("ComponentTests.Quit");
            var quit = go.AddComponent<QuitGame>();
            using (var log = new ComponentLogCapture())
            {
                const string toast = "AndroidJava com.unity3d.player.UnityPlayer.currentActivity.ShowAndroidMessage(再按一次返回退出游戏, 1.5)";
                // The first press only shows the toast; nothing quits.
                quit.quitGame();
                Assert.Contains(toast, log.Text);
                Assert.DoesNotContain("Application.Quit", log.Text);
                // 1.5 s later the toast has gone: the next press shows it again
                ComponentKit.Run(2f);
                quit.quitGame();
                // Splitting on the toast text gives one more part than the number of times it
                // appears, so 3 parts means 2 toasts.
                Assert.Equal(2, log.Text.Split(toast).Length - 1);
                Assert.DoesNotContain("Application.Quit", log.Text);
                // A second press while the toast is still up quits.
                quit.quitGame();
                Assert.Contains("Application.Quit", log.Text);
                // the back key held for a second asks the SDK to exit once
                Input.PressKey(KeyCode.Escape);
                ComponentKit.Run(1f);
                Input.ReleaseKey(KeyCode.Escape);
                ComponentKit.Run(0.5f);
                // The key was held for one second and then released, and exitSDK must appear
                // exactly once.
                Assert.Equal(1, log.Text.Split("UCGameSdk.exitSDK").Length - 1);
            }
            ComponentKit.Drop(go);
        }

        [Fact]
        public void ANextClickWaitedForInsideAWaitTakesTheNextClick()
        {
            var input = new InputSystem(null);
            // The private inputProcesser field is given an instance so that Update has something
            // to pass input to.
            ComponentKit.Set(input, "inputProcesser", new IInputProcesser(null));
            MethodInfo beginFrame = typeof(Input).GetMethod("BeginFrame", BindingFlags.NonPublic | BindingFlags.Static);
            var clicks = new List<string>();
            // One click: a frame with the button flag false, then the flag set true with
            // BeginFrame and input.Update called directly, then a frame with it false again.
            Action click = () =>
            {
                Input.SetMouse(new Vector3(5, 5, 0), false);
                PlayerLoop.RunFrame(0.01f);
                Input.SetMouse(new Vector3(5, 5, 0), true);
                beginFrame.Invoke(null, null);
                input.Update();
                Input.SetMouse(new Vector3(5, 5, 0), false);
                PlayerLoop.RunFrame(0.01f);
            };
            // Each handler registers a new wait from inside itself. The first click must fire only
            // the outer waits, and the waits added during that click must take the second click.
            input.WaitForNextClick(o => { clicks.Add("next"); input.WaitForNextClick(p => clicks.Add("next again")); });
            input.WaitForSpecialClick(o => true, o => { clicks.Add("special"); input.WaitForSpecialClick(p => true, p => clicks.Add("special again")); });
            click();
            Assert.Equal(new[] { "next", "special" }, clicks);
            click();
            Assert.Equal(new[] { "next", "special", "next again", "special again" }, clicks);
        }

        [Fact]
        public void DebrisTipPopsWithItsMessageAndHides()
        {
            CommonPageManager.ShowGetDebrisMessage("获得城墙碎片 x3");
            GameObject tip = UITool.CanvasGo.transform.Find("UI_DebrisTip(Clone)").gameObject;
            // The tip starts with its text set and its scale at 0.
            Assert.Equal(("获得城墙碎片 x3", 0f), (tip.GetComponentInChildren<Text>().text, tip.transform.localScale.x));
            ComponentKit.Run(0.5f);
            // After 0.5 s it is active and has grown to full scale.
            Assert.Equal((true, 1f), (tip.activeSelf, tip.transform.localScale.x));
            ComponentKit.Run(1.25f);
            // By 1.75 s in all, it has been hidden.
            Assert.False(tip.activeSelf);
        }

        [Fact]
        public void TestMessageAnswersThroughUpdate()
        {
            var answers = new List<(int, List<JsonObject>)>();
            var result = new List<JsonObject> { new JsonObject { ["id"] = 7 } };
            MessageManager.Instance().SendMessageForTest(MessageType.GET_OBJECT_INFO, 200, result, (code, list) => answers.Add((code, list)));
            // An Update right after sending gives no answer yet. The loop below polls every 10 ms
            // for up to 2 s until the answer arrives.
            MessageManager.Instance().Update();
            Assert.Empty(answers);
            for (var until = DateTime.UtcNow.AddSeconds(2); answers.Count == 0 && DateTime.UtcNow < until; Thread.Sleep(10))
                MessageManager.Instance().Update();
            // The callback gets the code and the same result list that was passed in.
            Assert.Equal(new[] { (200, result) }, answers);
        }

        [Fact]
        public void SerialTasksRunOneAfterAnother()
        {
            var helper = new TaskHelper(null);
            var log = new List<string>();
            Action firstDone = null, secondDone = null;
            // Each task gets a done callback. The next task starts only after the previous one
            // calls done and Update runs. The first callback runs after the last task is done.
            TaskHelper.BeginSerialTasks(() => log.Add("all"), done => { log.Add("first"); firstDone = done; }, done => { log.Add("second"); secondDone = done; });
            helper.Update();
            // Two Updates with no done call must not start the second task.
            helper.Update();
            Assert.Equal(new[] { "first" }, log);
            firstDone();
            helper.Update();
            Assert.Equal(new[] { "first", "second" }, log);
            secondDone();
            helper.Update();
            Assert.Equal(new[] { "first", "second", "all" }, log);
        }

        [Fact]
        public void GpsTestReportsTheFixAndMakesGpsReady()
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            GPSSystem gps = GPSSystem.Instance();
            GameInfo info = GameInfo.Instance();
            // The private values are saved boxed as objects so the finally block can restore them.
            object lon = ComponentKit.Get<float>(gps, "longitude"), lat = ComponentKit.Get<float>(gps, "latitude"), state = ComponentKit.Get<GPSState>(gps, "gpsState");
            object logined = ComponentKit.Get<bool>(info, "hasLogined");
            string zone = info.currentZoneId;
            var moves = new List<Vector2>();
            var zones = new List<string>();
            var ready = new List<GPSState>();
            Action<Vector2> onMove = moves.Add;
            Action<string> onZone = zones.Add;
            gps.OnGPSChange += onMove;
            gps.OnZoneChanged += onZone;
            object connection = typeof(MessageManager).GetField("m_pomeloConnection", any).GetValue(MessageManager.Instance());
            var waiting = (List<KeyValuePair<PomeloMsg, Action<JsonObject>>>)typeof(PomeloConnection).GetField("m_waitingMessages", any).GetValue(connection);
            try
            {
                ComponentKit.Set(gps, "longitude", 121.4801f);
                ComponentKit.Set(gps, "latitude", 31.2351f);
                // The state is set to LOADING so that WaitForGPS queues its callback rather than
                // answering at once.
                ComponentKit.Set(gps, "gpsState", GPSState.LOADING);
                ComponentKit.Set(info, "hasLogined", true);
                info.currentZoneId = null;
                gps.WaitForGPS(ready.Add);
                // Invokes the private GPSTest method on the fix that was set above.
                typeof(GPSSystem).GetMethod("GPSTest", any).Invoke(gps, null);
                // The expected zone comes from Constant.ZoneMatch on the same coordinates.
                string expectedZone = Constant.ZoneMatch(121.4801f, 31.2351f);
                // One move event with the fix, one zone event, and currentZoneId set to the same
                // zone.
                Assert.Equal((new Vector2(121.4801f, 31.2351f), expectedZone, expectedZone), (moves.Single(), zones.Single(), info.currentZoneId));
                Assert.Equal(new[] { GPSState.READY }, ready);
                KeyValuePair<PomeloMsg, Action<JsonObject>> sent;
                lock (waiting) sent = waiting.Last(m => m.Key.GetMethodName() == "wool.userHandler.gps");
                // The GPS message sends the coordinates as strings, along with the matched zone.
                Assert.Equal("{\"longitude\":\"121.4801\",\"latitude\":\"31.2351\",\"zoneId\":\"" + expectedZone + "\"}", sent.Key.GetParams().ToString());
                lock (waiting) waiting.Remove(sent);
            }
            finally
            {
                // Restores handlers, coordinates, state, login flag and zone, so the singletons
                // are unchanged for other tests.
                gps.OnGPSChange -= onMove;
                gps.OnZoneChanged -= onZone;
                ComponentKit.Set(gps, "longitude", lon);
                ComponentKit.Set(gps, "latitude", lat);
                ComponentKit.Set(gps, "gpsState", state);
                ComponentKit.Set(info, "hasLogined", logined);
                info.currentZoneId = zone;
            }
        }
    }
}
