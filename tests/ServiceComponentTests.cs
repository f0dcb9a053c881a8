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
        [ModuleInitializer]
        internal static void PointAtThisMachine()
        {
            if (Environment.GetEnvironmentVariable("SHEARING_SERVER_IP") == null)
                Environment.SetEnvironmentVariable("SHEARING_SERVER_IP", "127.0.0.1");
            if (Environment.GetEnvironmentVariable("SHEARING_SERVER_PORT") == null)
            {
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
        // The socket's receive loop spins once its peer closes: the server's end stays open.
        static Socket server;

        [Fact]
        public void CacheStoresEntriesAndReadsThemBack()
        {
            CacheUtility cache = CacheUtility.Instance();
            byte[] first = Encoding.UTF8.GetBytes("第一块建筑的劈分数据"), second = { 1, 2, 3, 4, 5, 0, 255 };
            Func<byte[], string[], bool> save = (data, args) =>
            {
                var written = new TaskCompletionSource<bool>();
                cache.SaveToChache(ok => written.TrySetResult(ok), data, args);
                return written.Task.Wait(2000) && written.Task.Result;
            };
            Func<string[], byte[]> load = args =>
            {
                var read = new TaskCompletionSource<byte[]>();
                cache.LoadFromCache(data => read.TrySetResult(data == null ? null : (byte[])data.Clone()), args);
                Assert.True(read.Task.Wait(2000), "no read callback");
                return read.Task.Result;
            };
            Assert.True(save(first, new[] { "ComponentTests", "tile", "1" }));
            Assert.True(save(second, new[] { "ComponentTests", "tile", "2" }));
            Assert.Equal(first, load(new[] { "ComponentTests", "tile", "1" }));
            Assert.Equal(second, load(new[] { "ComponentTests", "tile", "2" }));
            Assert.Null(load(new[] { "ComponentTests", "tile", "3" }));
            Assert.True(System.IO.File.Exists(Application.temporaryCachePath + "/ComponentTests"));
        }

        [Fact]
        public void TimerRunsOnceAfterItsTimeUnlessDeleted()
        {
            var fired = new List<string>();
            var clock = Stopwatch.StartNew();
            long at = 0;
            MessageTimer timer = MessageTimer.Instance();
            timer.RegisterTimer(() => { lock (fired) fired.Add("kept"); at = clock.ElapsedMilliseconds; }, 300);
            int deleted = timer.RegisterTimer(() => { lock (fired) fired.Add("deleted"); }, 300);
            timer.DeleteTimer(deleted);
            Thread.Sleep(800);
            lock (fired) Assert.Equal(new[] { "kept" }, fired);
            Assert.InRange(at, 290, 700);
        }

        [Fact]
        public void SocketSendsHeldMessagesInOrderAndLogsWhatItReceives()
        {
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(Constant.IP)), "SHEARING_SERVER_IP is not this machine: " + Constant.IP);
            var listener = new TcpListener(IPAddress.Parse(Constant.IP), Constant.port);
            listener.Start();
            using (var log = new ComponentLogCapture())
            {
                SocketConnection connection = SocketConnection.Instance();
                connection.Send("{\"route\":\"first\"}");
                connection.Send("{\"route\":\"second\"}");
                var accept = listener.AcceptSocketAsync();
                Assert.True(accept.Wait(2000), "no connection");
                listener.Stop();
                server = accept.Result;
                server.ReceiveTimeout = 2000;
                string expected = "{\"route\":\"first\"}{\"route\":\"second\"}", got = "";
                var buffer = new byte[256];
                while (got.Length < expected.Length) got += Encoding.UTF8.GetString(buffer, 0, server.Receive(buffer));
                Assert.Equal(expected, got);
                server.Send(Encoding.UTF8.GetBytes("{\"code\":200}"));
                Assert.True(log.WaitFor("conn接收到的信息：{\"code\":200}", 2000), log.Text);
            }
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
                quit.quitGame();
                Assert.Contains("AndroidJava com.unity3d.player.UnityPlayer.currentActivity.ShowAndroidMessage(再按一次返回退出游戏, 1.5)", log.Text);
                Assert.DoesNotContain("Application.Quit", log.Text);
                quit.quitGame();
                Assert.Contains("Application.Quit", log.Text);
            }
            ComponentKit.Drop(go);
        }

        [Fact]
        public void DebrisTipPopsWithItsMessageAndHides()
        {
            CommonPageManager.ShowGetDebrisMessage("获得城墙碎片 x3");
            GameObject tip = UITool.CanvasGo.transform.Find("UI_DebrisTip(Clone)").gameObject;
            Assert.Equal(("获得城墙碎片 x3", 0f), (tip.GetComponentInChildren<Text>().text, tip.transform.localScale.x));
            ComponentKit.Run(0.5f);
            Assert.Equal((true, 1f), (tip.activeSelf, tip.transform.localScale.x));
            ComponentKit.Run(1.25f);
            Assert.False(tip.activeSelf);
        }

        [Fact]
        public void TestMessageAnswersThroughUpdate()
        {
            var answers = new List<(int, List<JsonObject>)>();
            var result = new List<JsonObject> { new JsonObject { ["id"] = 7 } };
            MessageManager.Instance().SendMessageForTest(MessageType.GET_OBJECT_INFO, 200, result, (code, list) => answers.Add((code, list)));
            MessageManager.Instance().Update();
            Assert.Empty(answers);
            for (var until = DateTime.UtcNow.AddSeconds(2); answers.Count == 0 && DateTime.UtcNow < until; Thread.Sleep(10))
                MessageManager.Instance().Update();
            Assert.Equal(new[] { (200, result) }, answers);
        }

        [Fact]
        public void SerialTasksRunOneAfterAnother()
        {
            var helper = new TaskHelper(null);
            var log = new List<string>();
            Action firstDone = null, secondDone = null;
            TaskHelper.BeginSerialTasks(() => log.Add("all"), done => { log.Add("first"); firstDone = done; }, done => { log.Add("second"); secondDone = done; });
            helper.Update();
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
            object lon = ComponentKit.Get<float>(gps, "longitude"), lat = ComponentKit.Get<float>(gps, "latitude"), state = ComponentKit.Get<GPSState>(gps, "gpsState");
            object logined = ComponentKit.Get<bool>(info, "hasLogined");
            string zone = info.currentZoneId;
            var moves = new List<Vector2>();
            var zones = new List<string>();
            var ready = new List<GPSState>();
            Action<Vector2> onMove = moves.Add;
            Action<string> onZone = zones.Add;
            gps.OnGPSGhange += onMove;
            gps.OnZoneChanged += onZone;
            object connection = typeof(MessageManager).GetField("m_pomeloConnection", any).GetValue(MessageManager.Instance());
            var waiting = (Dictionary<PomeloMsg, Action<JsonObject>>)typeof(PomeloConnection).GetField("m_waitingMessages", any).GetValue(connection);
            try
            {
                ComponentKit.Set(gps, "longitude", 121.4801f);
                ComponentKit.Set(gps, "latitude", 31.2351f);
                ComponentKit.Set(gps, "gpsState", GPSState.LOADING);
                ComponentKit.Set(info, "hasLogined", true);
                info.currentZoneId = null;
                gps.WaitForGPS(ready.Add);
                typeof(GPSSystem).GetMethod("GPSTest", any).Invoke(gps, null);
                string expectedZone = Constant.ZoneMatch(121.4801f, 31.2351f);
                Assert.Equal((new Vector2(121.4801f, 31.2351f), expectedZone, expectedZone), (moves.Single(), zones.Single(), info.currentZoneId));
                Assert.Equal(new[] { GPSState.READY }, ready);
                PomeloMsg sent;
                lock (waiting) sent = waiting.Keys.Last(m => m.GetMethodName() == "wool.userHandler.gps");
                Assert.Equal("{\"longitude\":\"121.4801\",\"latitude\":\"31.2351\",\"zoneId\":\"" + expectedZone + "\"}", sent.GetParams().ToString());
                lock (waiting) waiting.Remove(sent);
            }
            finally
            {
                gps.OnGPSGhange -= onMove;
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
