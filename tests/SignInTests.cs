/*
 * Drives sign-in and map entry end to end, then checks the game's own rules in-process. The outer
 * tests start the player through Player.Run with a script of wait, gps, tree, click, type and quit
 * commands. They then search the printed output and the server log, where "<-" lines carry a
 * request's parameters and "->" lines a reply's code and account. The nested Rules class builds
 * panels, GameInfo, MessageManager and TimerSystem directly. It reaches private members by
 * reflection, answers queued requests with Queued.Answer, and advances time with
 * PlayerLoop.RunFrame or ComponentKit.Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Sign in and enter the map: SDK and account login, new player, nickname, loading,
    // GPS, server time, session loss.
    public class SignInTests
    {
        /// <summary>
        /// Scene paths of the nickname panel's clone and of the message box's text; a tree command
        /// on Message prints a content line holding the shown text.
        /// </summary>
        const string SetName = "Canvas/UI_SetNamePanel(Clone)";
        const string Message = "Canvas/UI_Message(Clone)/Bg/content";

        [Fact]
        public void SdkLoginBringsANewPlayerToTheMapWithAPastureThenTheNicknamePanelAndReportsGps()
        {
            // A fresh sid per run; the server log names the account as uc_ followed by this sid,
            // which the assertions below rebuild.
            string sid = Player.NewSid();
            // The first gps fix comes before the 14 second load, so the pasture is placed from it;
            // the trees are printed once the map is up, and the second fix comes afterwards so
            // that its report can be told apart from the first.
            string output = Player.Run("wait 0.5\ngps 116.3969,39.9092\nwait 14\ntree Canvas\ntree MapTerrain/PastureParent\ngps 121.4801,31.2351\nwait 6\nquit\n", sid: sid);
            string log = Player.ServerLog;
            Assert.Contains("<- connector.userHandler.UCGameLogin {\"sid\":\"" + sid + "\"}", log);
            Assert.Contains("-> connector.entryHandler.enter 200 uc_" + sid, log);
            // Made at the phone's fix plus the offsets, with its wall intact.
            Assert.Matches("-> wool.pastureHandler.createNewPasture 200 uc_" + sid + " .*\"longitude\":116\\.39[5-7]\\d*,\"latitude\":39\\.9(0[89]|10)", log);
            // Only the text after the pasture tree command is searched, so the wall sprite must
            // come from the pasture and not from the Canvas tree.
            Assert.Contains("cityWallSprite_up [sprite 3_1_1_1]", Player.After(output, "tree MapTerrain/PastureParent"));
            Assert.Contains("Scene loaded: 2_MapScene", output);
            Assert.DoesNotContain("UI_LoadingPanel", output);
            // Carriage returns are removed so the "\n" in the expected tree matches Windows line
            // endings; for a new player the cancel button is printed as disabled.
            Assert.Contains("Btn_ReNameEnSure\n      Btn_Cancel [disabled]\n", output.Replace("\r", ""));
            Assert.Contains("UI_MyGPS(Clone)\n    myPictrue", output.Replace("\r", ""));
            // The expected zoneId is computed by Constant.ZoneMatch from the same coordinates, and
            // the coordinates are expected as strings in the request.
            Assert.Contains("<- wool.userHandler.gps {\"longitude\":\"121.4801\",\"latitude\":\"31.2351\",\"zoneId\":\"" + Constant.ZoneMatch(121.4801f, 31.2351f) + "\"}", log);
        }

        [Fact]
        public void SdkLoginWithoutTheServerGivesUpAndExits()
        {
            // The gate port comes from Player.DeadPort; after 22 seconds the message text is
            // printed, and clicking its confirm button must lead to the SDK exit with no map scene
            // loaded.
            string output = Player.Run("wait 22\ntree " + Message + "\nclick Canvas/UI_Message(Clone)/Bg/Btn_sure\nwait 1\nquit\n", gatePort: Player.DeadPort());
            Assert.Contains("content \"连接不上服务器，请退出游戏重新登录！\"", output);
            Assert.Contains("UCGameSdk.exitSDK", output);
            Assert.DoesNotContain("Scene loaded: 2_MapScene", output);
        }

        [Fact]
        public void AccountLoginWaitsForTheServerThenEntersTheMap()
        {
            // The same script runs twice: against Player.DeadPort the login click must show the
            // waiting message, and against the normal server it must sign in as Test_1 and load
            // the map.
            const string script = "wait 5\nclick Canvas/UI_LoginPanel/Btn_Login\ntree " + Message + "\nwait 5\nquit\n";
            string offline = Player.Run(script, platform: "WindowsEditor", gatePort: Player.DeadPort());
            Assert.Contains("content \"正在连接服务器……\"", offline);
            string output = Player.Run(script, platform: "WindowsEditor");
            Assert.Contains("登入成功,用户信息为:{\"account\":\"Test_1\"", output);
            Assert.Contains("Scene loaded: 2_MapScene", output);
        }

        [Fact]
        public void NewPlayerPicksANicknameRefusingEmptyAndTakenNames()
        {
            string sid = Player.NewSid();
            // Characters 2 to 7 of the fresh sid make a name no earlier run has taken;
            // Substring(2, 6) needs a sid of at least 8 characters.
            string name = "羊" + sid.Substring(2, 6);
            // In order, the steps are: confirm with an empty input, roll a random name, type a
            // name that is expected to be taken, type the fresh name, then close the success
            // message and print the Canvas.
            string output = Player.Run("wait 14\n" +
                "click " + SetName + "/Bg/Btn_ReNameEnSure\ntree " + Message + "\n" +
                "click " + SetName + "/Bg/InputField_name/Btn_random\nwait 2\ntree " + SetName + "\n" +
                "type " + SetName + " 牧羊少年\nclick " + SetName + "/Bg/Btn_ReNameEnSure\nwait 0.5\ntree " + Message + "\n" +
                "type " + SetName + " " + name + "\nclick " + SetName + "/Bg/Btn_ReNameEnSure\nwait 0.5\ntree " + Message + "\n" +
                "click Canvas/UI_Message(Clone)/Bg/Btn_sure\nwait 1\ntree Canvas\nquit\n", sid: sid);
            string log = Player.ServerLog;
            Assert.Contains("content \"小主，请输入您的昵称\"", output);
            // The nickname the server returned for setRandomName is captured from the log, and the
            // panel's input must show exactly that text.
            string random = Regex(log, "-> connector.userHandler.setRandomName 200 uc_" + sid + " .*\"nickname\":\"([^\"]+)\"");
            Assert.Contains("UI_SetNamePanel(Clone) [input \"" + random + "\"]", output);
            Assert.Contains("content \"重名，请重新设置\"", output);
            Assert.Contains("content \"设置成功\"", output);
            Assert.Contains("<- connector.userHandler.updatePersonalInfo {\"nickName\":\"" + name + "\",\"sex\":\"男\"}", log);
            Assert.Contains("-> connector.userHandler.updatePersonalInfo 200 uc_" + sid, log);
            // LastIndexOf picks the final Canvas tree, printed after the success message was
            // closed, so the novice guide must be up and the name panel gone.
            string after = output.Substring(output.LastIndexOf("> tree Canvas"));
            Assert.Contains("UI_NoviceGuide(Clone)", after);
            Assert.DoesNotContain("UI_SetNamePanel(Clone)", after);
        }

        [Fact]
        public void NamedPlayerGetsTheDailyPanelAndRenamesWithTheCardFromTheBackpack()
        {
            const string bag = "Canvas/UI_BackpackPanel(Clone)/Bg";
            string output = Player.Run("wait 14\ntree Canvas\n" +
                "click Canvas/UI_Main(Clone)/Btn_Backpack\nwait 1\nclick " + bag + "/Scroll View/Viewport/Content/3001/Bg\nwait 0.5\n" +
                "click " + bag + "/InfoPanel/Bg/Btn_use\nwait 2.5\ntree " + SetName + "\n" +
                "type " + SetName + " 新名小羊\nclick " + SetName + "/Bg/Btn_ReNameEnSure\nwait 0.5\ntree " + Message + "\nquit\n", sid: "t-signin-rename");
            // Everything before the first echoed click is the initial Canvas tree, so the daily
            // panel must open on entry without the name panel.
            string first = output.Substring(0, output.IndexOf("> click"));
            Assert.Contains("UI_DailyPanel", first);
            Assert.DoesNotContain("UI_SetNamePanel(Clone)", first);
            // Unlike the new player's panel, the cancel button here is enabled, and it sits at a
            // shallower indent in the tree.
            Assert.Contains("Btn_ReNameEnSure\n    Btn_Cancel\n", output.Replace("\r", ""));
            Assert.Contains("content \"设置成功\"", output);
            Assert.Contains("<- wool.userHandler.changeNickName {\"newNickName\":\"新名小羊\"}", Player.ServerLog);
            Assert.Contains("-> wool.userHandler.changeNickName 200 signin_renamer", Player.ServerLog);
        }

        [Fact]
        public void TheServerClockIsAskedAtStart()
        {
            // A private OwnServer per test: its Log holds only this run's traffic, and disposing
            // it at the end of the using block stops it.
            using (var server = new OwnServer())
            {
                Player.Run("wait 3\nquit\n", platform: "WindowsEditor", gatePort: server.Port);
                Assert.Matches("-> connector.entryHandler.getServerTime 200 +\\{\"code\":200,\"result\":\\{\"time\":\"", server.Log);
            }
        }

        // The server restarts under a player, who has a new session there: with a UC sid the game
        // signs in again; with none it goes back to the login scene once, and the button signs in
        // as at the start; a second loss retries silently as the first did.
        [Fact]
        public void APlayerWhoseSessionIsLostSignsInAgain()
        {
            // One server per player, so that each session loss can be caused and checked alone;
            // both players run at once on Task.Run so that the restarts land while they are in the
            // map.
            using (var uc = new OwnServer())
            using (var server = new OwnServer())
            {
                var sdk = System.Threading.Tasks.Task.Run(() => Player.Run("wait 24\nquit\n", sid: "uc-test-1", gatePort: uc.Port));
                var run = System.Threading.Tasks.Task.Run(() => Player.Run("wait 5\nclick Canvas/UI_LoginPanel/Btn_Login\nwait 16\n" +
                    "click Canvas/UI_LoginPanel/Btn_Login\nwait 4\ntree Canvas/UI_Main(Clone)\nwait 14\nquit\n", platform: "WindowsEditor", gatePort: server.Port));
                const string enter = "-> connector.entryHandler.enter 200 Test_1";
                // Searching from offset 0 needs both players to have entered once; the log is
                // passed as the failure message.
                Assert.True(uc.WaitFor(enter, 0) && server.WaitFor(enter, 0), server.Log);
                // Restart returns the log offset at which the restart happened, and later WaitFor
                // calls and Substring calls read only what came after it.
                int ucRestart = uc.Restart();
                int restart = server.Restart();
                Assert.True(server.WaitFor(enter, restart), server.Log);
                // The eight second pause lets the account player sign in again and reach the map
                // before the second loss, which must be retried in the same way.
                Thread.Sleep(8000);
                int second = server.Restart();

                Assert.Contains("断线重连成功", sdk.Result);
                Assert.Matches("<- connector.userHandler.UCGameLogin \\{\"sid\":\"uc-test-1\"\\}[\\s\\S]*-> wool.userHandler.gps 200 Test_1", uc.Log.Substring(ucRestart));
                string output = run.Result;
                // A gps reply of 700 after the restart shows the report reaching the server on the
                // lost session, which is what sets off signing in again.
                Assert.Contains("-> wool.userHandler.gps 700", server.Log.Substring(restart));
                // Exactly one load of the login scene after the first entry: the second loss must
                // not send the player back to it.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(Player.After(output, "wait 16"), "Scene loaded: 1_LoginScene"));
                Assert.Matches("WhiteWoolframe\\s+Text \"5000\"", Player.After(output, "tree Canvas/UI_Main(Clone)"));
                Assert.Contains("-> wool.userHandler.gps 700", server.Log.Substring(second));
            }
        }

        static GameInfo NewGameInfo()
        {
            // Activator with nonPublic true reaches a non-public constructor, so each call yields
            // a fresh GameInfo object instead of the shared GameInfo.Instance().
            return (GameInfo)Activator.CreateInstance(typeof(GameInfo), true);
        }

        /// <summary>
        /// Fails the test with the pattern as its message when nothing matches; the pattern must
        /// have a capture group, because group 1 is returned.
        /// </summary>
        static string Regex(string text, string pattern)
        {
            var m = System.Text.RegularExpressions.Regex.Match(text, pattern);
            Assert.True(m.Success, pattern);
            return m.Groups[1].Value;
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            /// <summary>
            /// Public and non-public instance members, for reflection on panels' private fields and
            /// methods.
            /// </summary>
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            // A parent like UI_Main holding the panels, as GetParent().FindChild finds them.
            static UIBase Parent(params UIBase[] children)
            {
                var top = new UIBase();
                // The child list is written by reflection and each child is parented to top, so
                // that both the list and GetParent describe the same tree.
                typeof(UIBase).GetField("childUIList", Any).SetValue(top, children.ToList());
                foreach (UIBase child in children) ComponentKit.SetParent(child, top);
                return top;
            }

            [Fact]
            public void RefusedRandomNameGivesTheButtonBackAndKeepsTheInput()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var panel = new UI_SetNamePanel();
                panel.Initial();
                // StartCoroutine belongs to MonoBehaviour, so the private RollRandomName coroutine
                // is run on a component of a throwaway object.
                var host = new GameObject("SignInTests.Host").AddComponent<ComponentTestsBeacon>();
                InputField input = panel.Root.GetComponentInChildren<InputField>();
                input.text = "小羊";
                host.StartCoroutine((System.Collections.IEnumerator)typeof(UI_SetNamePanel).GetMethod("RollRandomName", Any).Invoke(panel, null));
                // One frame lets the coroutine send setRandomName before the refusal is queued as
                // its answer.
                PlayerLoop.RunFrame(0.1f);
                Queued.Answer("connector.userHandler.setRandomName", "{\"code\":500}");
                ComponentKit.Run(1.5f);
                // After a code 500 reply, the random button must be enabled again and the typed
                // text left as it was.
                Assert.Equal((true, "小羊"), (panel.Root.Find("Bg/InputField_name/Btn_random").GetComponent<Button>().enabled, input.text));
                ComponentKit.Drop(host.gameObject);
                panel.Release();
            }

            [Fact]
            public void AcceptedRenameShrinksThePanelAwayOnce()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var panel = new UI_SetNamePanel();
                var bag = new UI_BackpackPanel();
                // The backpack is made a sibling under a shared parent, and given a content
                // transform, so the panel can find it when a rename succeeds.
                Parent(panel, bag);
                ComponentKit.Set(bag, "content", new GameObject("SignInTests.Bag").transform);
                panel.Initial();
                GameInfo info = GameInfo.Instance();
                PropertyInfo account = typeof(GameInfo).GetProperty("account");
                // The singleton's fields are saved and restored in finally, because every test in
                // the Engine collection shares GameInfo.Instance().
                var saved = (info.nickName, info.account, info.myPasture, info.myProperty);
                try
                {
                    info.nickName = "旧名";
                    account.SetValue(info, "signin_rule");
                    info.myPasture = new Pasture(1, "旧名", Vector2.zero, 500, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 9201);
                    // One rename card; a successful rename must leave its count at 0.
                    info.myProperty = new Dictionary<PropertyID, Property> { [PropertyID.ReNameCard] = new Property(PropertyID.ReNameCard, 1) };
                    panel.ShowPanel(false);
                    ComponentKit.Run(0.5f);
                    panel.Root.GetComponentInChildren<InputField>().text = "新名";
                    // The click sends changeNickName; the queued 200 reply is its answer, and
                    // confirming the success message starts the closing animation.
                    panel.OnChangeNickNameClick();
                    Queued.Answer("wool.userHandler.changeNickName", "{\"code\":200}");
                    GameObject.Find("Canvas/UI_Message(Clone)/Bg/Btn_sure").GetComponent<Button>().onClick.Invoke();
                    Transform bg = panel.Root.Find("Bg");
                    var scales = new List<float>();
                    // The background scale is sampled over eight frames of 0.1 seconds; equality
                    // with its own descending order means it never grew back while shrinking.
                    for (int i = 0; i < 8; i++)
                    {
                        PlayerLoop.RunFrame(0.1f);
                        scales.Add(bg.localScale.x);
                    }
                    Assert.Equal(scales.OrderByDescending(s => s), scales);
                    Assert.Equal((false, "新名", 0), (panel.Root.gameObject.activeSelf, info.nickName, info.myProperty[PropertyID.ReNameCard].num));
                }
                finally
                {
                    info.nickName = saved.nickName;
                    account.SetValue(info, saved.account);
                    (info.myPasture, info.myProperty) = (saved.myPasture, saved.myProperty);
                    panel.Release();
                }
            }

            [Fact]
            public void LoadingWithoutANicknameOpensTheSetNamePanelAlone()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var loading = new UI_LoadingPanel();
                var setName = new UI_SetNamePanel();
                var daily = new UI_DailyPanel();
                // The loading, name and daily panels share one parent so the loading panel can
                // find its siblings; the loading root is the scene's Canvas/UI_LoadingPanel.
                UIBase main = Parent(loading, setName, daily);
                ComponentKit.Set(main, "_root", new GameObject("SignInTests.Main").transform);
                Transform root = GameObject.Find("Canvas/UI_LoadingPanel").transform;
                ComponentKit.Set(loading, "_root", root);
                ComponentKit.Set(loading, "slider", root.Find("Slider").GetComponent<Slider>());
                setName.Initial();
                daily.Initial();
                // isSignIn is set true on the daily panel, and the assertion checks that it still
                // stays hidden while the nickname is missing.
                daily.isSignIn = true;
                var host = new GameObject("SignInTests.Host").AddComponent<ComponentTestsBeacon>();
                GameInfo info = GameInfo.Instance();
                PropertyInfo account = typeof(GameInfo).GetProperty("account");
                var saved = (info.nickName, info.account);
                info.nickName = null;
                account.SetValue(info, "signin_rule");
                try
                {
                    // The map callback reports Finished before the slider coroutine runs, and nine
                    // seconds are then allowed for the slider to end.
                    loading.LoadMapCallback(Mapbox.Unity.Map.ModuleState.Finished);
                    host.StartCoroutine((System.Collections.IEnumerator)typeof(UI_LoadingPanel).GetMethod("LoadingSlider", Any).Invoke(loading, null));
                    ComponentKit.Run(9f);
                    Assert.Equal((false, true, false), (root.gameObject.activeSelf, setName.Root.gameObject.activeSelf, daily.Root.gameObject.activeSelf));
                }
                finally
                {
                    info.nickName = saved.nickName;
                    account.SetValue(info, saved.account);
                    ComponentKit.Drop(host.gameObject, root.gameObject, main.Root.gameObject);
                    setName.Release();
                    daily.Release();
                }
            }

            [Fact]
            public void ExpGivesTheLevelAndWhatIsLeftOfIt()
            {
                GameInfo info = NewGameInfo();
                var levels = 0;
                // The handler counts only PlayerLv notifications, so levels tallies level changes
                // across both Exp sets.
                info.OnPlayerInfoChanged += t => { if (t == TypeInfo.PlayerLv) levels++; };
                info.Exp = 1070;
                Assert.Equal((1, 1070), (info.PlayerLevel, info.leftExp));
                info.Exp = 2500;
                // The expected addExp of 1430 equals 2500 - 1070, the rise since the previous set;
                // by ExpToLv, 2500 is level 3, with 281 expected to be left over.
                Assert.Equal((3, 281, 1430, 2), (info.PlayerLevel, info.leftExp, info.addExp, levels));
                info.Exp = 0;
                // Zero experience still gives level 1, not 0.
                Assert.Equal(1, info.PlayerLevel);
            }

            [Fact]
            public void ReplyResultBecomesAListOfObjects()
            {
                var got = new List<(int, int)>();
                // The three replies are an object result, an array result and a code without any
                // result; they must give lists of 1, 2 and 0 objects, each with the reply's code.
                foreach (string reply in new[] { "{\"code\":200,\"result\":{\"a\":1}}", "{\"code\":200,\"result\":[{\"a\":1},{\"a\":2}]}", "{\"code\":800}" })
                {
                    MessageManager.Instance().SendMessage(MessageType.GET_OBJECT_INFO, (code, list) => got.Add((code, list.Count)));
                    Queued.Answer("wool.shopHandler.getObjectInfo", reply);
                }
                Assert.Equal(new[] { (200, 1), (200, 2), (800, 0) }, got);
            }

            [Fact]
            public void AccountLoginCodesShowTheirMessages()
            {
                var cases = new[] { (101, "用户不存在！"), (102, "密码错误！"), (800, "请输入用户名和密码！"), (500, "数据错误，返回登录界面") };
                foreach (var (code, text) in cases)
                {
                    int got = 0;
                    // A fresh GameInfo per case; the callback receives the reply's code, and the
                    // message box must show the text paired with that code.
                    NewGameInfo().Login_TelePhone(c => got = c);
                    Queued.Answer("connector.userHandler.login", "{\"code\":" + code + "}");
                    Assert.Equal((code, text), (got, GameObject.Find(Message).GetComponent<Text>().text));
                }
            }

            [Fact]
            public void SyncTimeFollowsTheServerClock()
            {
                var timer = new TimerSystem();
                // The private GetOffset sends getServerTime; the queued reply gives a server clock
                // one hour ahead, in the yyyy-MM-dd HH:mm:ss format.
                typeof(TimerSystem).GetMethod("GetOffset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, null);
                Queued.Answer("connector.entryHandler.getServerTime", "{\"code\":200,\"result\":{\"time\":\"" + DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}}");
                // The 0.1 minute margin covers the seconds cut off by the reply format and the
                // time the test itself takes.
                Assert.InRange((timer.GetSyncTime() - DateTime.Now).TotalMinutes, 59.9, 60.1);
            }
        }
    }
}
