/*
 * Runs the game through Player.Run with a command script (wait, click, type, tap, tree, gps, key,
 * quit) and checks its console output, its saved PlayerPrefs and the test server's logs read
 * through Player.Replies and Player.ServerLog. Scripts are built from shared fragments:
 * OpenSettings, FirstName and HelpAndClose. A sid ties a run to one account, and two runs that
 * share a sid and a data path see the same saved state. The nested Rules class calls SDK
 * callbacks, the account record, DES helpers, set-panel options and network-error handling
 * directly. It captures console output through Tee and reads the account record through Read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Shearing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Settings, guides, logout, quit, network loss, SDK pay/role/page, account record.
    public class SettingsTests
    {
        /// <summary>
        /// Path prefix of the controls inside the settings panel.
        /// </summary>
        const string SetPanel = "Canvas/UI_SetPanel(Clone)/Bg/";
        /// <summary>
        /// Gives the game 12 s to bring up the main UI before clicking its settings button.
        /// </summary>
        const string OpenSettings = "wait 12\nclick Canvas/UI_Main(Clone)/Btn_Setting\n";

        [Fact]
        public void SoundAndAutoLoginTogglesSwitchTheAudioAndAreReadBackAfterARestart()
        {
            string sid = Player.NewSid();
            string data = Path.Combine(Path.GetTempPath(), "shearing-" + sid);
            // The first run turns off background sound and auto-login, then prints the audio
            // sources.
            string first = Player.Run(OpenSettings + "click " + SetPanel + "Toggle_bg\nclick " + SetPanel + "Toggle_Login\ntree Audio Source\nquit\n", sid: sid, dataPath: data);
            // Only the background source is muted. The effect source is not.
            Assert.Matches(@"Bg Source \[audio bgm_pasture muted\]\r?\n\s+Effect Source \[audio \w+\]", first);

            // The second run reuses the sid and data path, so the toggles it prints must be read
            // back from the first run's saved prefs.
            string second = Player.Run("wait 12\ntree Audio Source\nclick Canvas/UI_Main(Clone)/Btn_Setting\ntree Canvas/UI_SetPanel(Clone)\nclick " + SetPanel + "Toggle_se\ntree Audio Source\nquit\n", sid: sid, dataPath: data);
            Assert.Matches(@"Bg Source \[audio bgm_pasture muted\]\r?\n\s+Effect Source \[audio \w+\]", second);
            Assert.Matches(@"Toggle_bg \[off\]\r?\n\s+Toggle_se \[on\](.*\r?\n)+?\s+Toggle_Login \[off\]", second);
            // After Toggle_se is clicked, the effect source is muted as well.
            Assert.Matches(@"Bg Source \[audio bgm_pasture muted\]\r?\n\s+Effect Source \[audio \w+ muted\]", second);
            Assert.Contains("\"Sound\":0", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
        }

        [Fact]
        public void LogoutSendsLogOutReturnsToTheLoginSceneAndSignsInAgain()
        {
            string sid = Player.NewSid(), account = "uc_" + sid;
            string output = Player.Run(OpenSettings + "click " + SetPanel + "Btn_logoff\nwait 8\nquit\n", sid: sid);
            // Only output after the logout click is checked, so the first sign-in cannot satisfy
            // the pattern.
            string after = output.Substring(output.IndexOf("> click " + SetPanel + "Btn_logoff"));
            Assert.Matches(@"UCGameSdk.logout[\s\S]*Scene loaded: 1_LoginScene[\s\S]*UCGameSdk.login[\s\S]*Scene loaded: 2_MapScene", after);
            string[] lines = Player.Replies(account);
            // The server log must show a logOut reply followed later by a UCGameLogin reply.
            int logOut = Array.FindIndex(lines, l => l.StartsWith("-> connector.entryHandler.logOut 200"));
            int secondLogin = Array.FindLastIndex(lines, l => l.StartsWith("-> connector.userHandler.UCGameLogin 200"));
            Assert.True(logOut >= 0 && secondLogin > logOut, string.Join("\n", lines));
            // There are two enter replies in all, one for each sign-in.
            Assert.Equal(2, lines.Count(l => l.StartsWith("-> connector.entryHandler.enter 200")));
        }

        const string Guide = "Canvas/UI_NoviceGuide(Clone)/", Tutorial = "Canvas/UI_BeginnerGuide(Clone)/Mask/";
        /// <summary>
        /// Reopens the guide through the help button, passes it, and prints the whole canvas for
        /// LastTree.
        /// </summary>
        const string HelpAndClose = "click Canvas/UI_Main(Clone)/Btn_Setting\nclick " + SetPanel + "Btn_help\nwait 1\nclick " + Guide + "Btn_pass\nwait 1\ntree Canvas\nquit\n";

        // A new player's first nickname: the OK on "设置成功" opens the novice guide and makes the player a beginner.
        static string FirstName(string name)
        {
            return "wait 13\ntype Canvas/UI_SetNamePanel(Clone) " + name + "\nclick Canvas/UI_SetNamePanel(Clone)/Bg/Btn_ReNameEnSure\nwait 1\nclick Canvas/UI_Message(Clone)/Bg/Btn_sure\nwait 0.5\n";
        }

        static string LastTree(string output)
        {
            // Keeps only the output from the last full canvas tree onward. If no such tree was
            // printed, the index is -1 and Substring throws.
            return output.Substring(output.LastIndexOf("> tree Canvas\n"));
        }

        [Fact]
        public void NoviceGuidePagesClosesIntoTheTutorialAndSkippingItEndsTheBeginnerState()
        {
            string sid = Player.NewSid();
            // The name uses the sid after its first four characters, so each run gets a new name.
            string output = Player.Run(FirstName("羊" + sid.Substring(4)) + "tree Canvas/UI_NoviceGuide(Clone)\nclick " + Guide + "Bg/1/next\nwait 0.5\nclick " + Guide + "Bg/2/next\nwait 0.5\n"
                + "click " + Guide + "Bg/3/previous\nwait 0.5\ntap " + Guide + "Bg\nclick " + Guide + "Bg/7/Btn_close\nwait 1\ntree " + Tutorial + "Text\n"
                + "click Canvas/UI_BeginnerGuide(Clone)/Btn_pass\n" + HelpAndClose, sid: sid);
            string shown = output.Substring(output.IndexOf("> tree Canvas/UI_NoviceGuide(Clone)"));
            foreach (string page in new[] { "1", "2", "3", "4", "5", "6", "7" })
            {
                // Each guide page appears as a node named 1 to 7, indented four spaces in the
                // printed tree.
                Assert.Matches(@"\n {4}" + page + @"\r?\n", shown);
            }
            Assert.Contains("tap at -640 360", output);
            Assert.Contains("Text \"点击他人牧场\"", output);
            // After passing the tutorial and closing the reopened guide, neither panel is left.
            Assert.DoesNotContain("UI_NoviceGuide", LastTree(output));
            Assert.DoesNotContain("UI_BeginnerGuide", LastTree(output));
        }

        [Fact]
        public void BeginnerTutorialStealsSwitchesViewAttacksAndEndsAtTheUpgrade()
        {
            string step = "click " + Tutorial + "Button\n", tip = "tree " + Tutorial + "Text\n";
            string output = Player.Run("wait 0.2\ngps 121.55,31.4\n" + FirstName("新手教程羊") + "click " + Guide + "Btn_pass\nwait 1\n" + tip + step + tip + step + tip + step + "wait 5.5\n" + tip
                + step + "wait 2.5\n" + tip + step + tip + step + tip + step + tip + step + "wait 4.5\n" + tip + step + "wait 1\n" + tip + step + "tree Canvas/UI_Tip(Clone)\n" + HelpAndClose, sid: "t-set-b1");
            // Only lines that start with Text are taken, so indented Text nodes in the final
            // canvas tree are left out. Ten tip commands give ten lines, in order.
            string[] tips = Regex.Matches(output, "(?m)^Text \"(.+)\"\r?$").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "点击他人牧场", "点击捣乱按钮", "使用道具捣乱别人的牧场", "切换到牧场视角", "点击他人牧场", "点击攻击按钮", "使用道具攻击别人的牧场", "进行瞄准", "点击建筑按钮", "升级牧场" }, tips);
            Assert.Contains("UI_Tip(Clone) \"新手教程结束，请开始你的牧场之旅~\"", output);
            Assert.DoesNotContain("UI_BeginnerGuide", LastTree(output));
            string[] lines = Player.Replies("set_b1");
            // Request lines in the server log carry the JSON parameters the client sent.
            Assert.Contains("<- wool.pastureHandler.steal {\"pastureId\":\"2202\",\"objId\":\"101\"}", Player.ServerLog);
            Assert.Contains("<- wool.pastureHandler.getPastureById {\"pastureId\":\"2202\"}", Player.ServerLog);
            Assert.Contains(lines, l => l.StartsWith("-> wool.pastureHandler.steal 200"));
            Assert.Contains(lines, l => l.StartsWith("-> wool.shopHandler.consumeObject 200 set_b1 {\"code\":200,\"result\":{\"objectId\":201"));
        }

        [Fact]
        public void TheBackKeyAsksTheSdkToExitAndTheGameQuits()
        {
            string output = Player.Run("wait 2\nkey escape\nwait 20\ntree Canvas\n");
            // The SDK exit comes first, then the success message, then Application.Quit.
            Assert.Matches(@"UCGameSdk.exitSDK[\s\S]*退出游戏成功\r?\nApplication.Quit", output);
            // The game has quit, so the tree command after the 20 s wait never runs.
            Assert.DoesNotContain("> tree Canvas", output);
        }

        [Fact]
        public void ALostServerIsRetriedSilentlyThenTheDialogRetriesOnOk()
        {
            string sid = Player.NewSid();
            using (var server = new OwnServer())
            {
                // The game runs on a background task, so the test can stop and restart the server
                // while it plays.
                Task<string> run = System.Threading.Tasks.Task.Run(() => Player.Run("wait 20\ntree Canvas/UI_Message(Clone)\nclick Canvas/UI_Message(Clone)/Bg/Btn_sure\nwait 3\nquit\n", sid: sid, gatePort: server.Port));
                Assert.True(server.WaitFor("-> connector.entryHandler.enter 200 uc_" + sid, 0), server.Log);
                // The server is stopped 2 s after the enter reply and stays down for 6 s.
                Thread.Sleep(2000);
                server.Stop();
                Thread.Sleep(6000);
                int restart = server.Restart();
                string output = run.Result;
                string lost = output.Substring(output.IndexOf("> wait 20"));
                // More than one failed connect line shows that the client retried on its own
                // before giving up.
                Assert.True(Regex.Matches(lost, "Pomelo: connect to 127.0.0.1:" + server.Port + " failed").Count > 1, output);
                // Then the dialog shows, with its OK button.
                Assert.Matches("content \"请检查网络，确定后重新连接服务器\"\r?\n\\s+Btn_sure", lost);
                // After OK, the client asks the restarted server's gate for an entry again.
                Assert.True(server.WaitFor("<- gate.gateHandler.queryEntry", restart), server.Log);
            }
        }

        /// <summary>
        /// Copies everything written to both writers. The second writer is locked on each write
        /// because the game may write from several threads. TextWriter's other overloads fall back
        /// to Write(char), so they are copied as well.
        /// </summary>
        sealed class Tee : TextWriter
        {
            readonly TextWriter a, b;
            public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void Write(char value) { a.Write(value); lock (b) b.Write(value); }
            public override void Write(string value) { a.Write(value); lock (b) b.Write(value); }
            public override void WriteLine(string value) { a.WriteLine(value); lock (b) b.WriteLine(value); }
        }

        /// <summary>
        /// Turns the callback read into a blocking one. Returns null if no answer comes within 5 s,
        /// or if the answer itself is null.
        /// </summary>
        static AccountInfo Read()
        {
            var done = new TaskCompletionSource<AccountInfo>();
            AccountRecorder.ReadAccountInfo(info => done.TrySetResult(info));
            return done.Task.Wait(5000) ? done.Task.Result : null;
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            [Fact]
            public void SdkPayEndsUnpaidAndRoleAndPageAnswerTheirCallbacks()
            {
                var go = new GameObject("SettingsTests.UC");
                go.AddComponent<UCCallbackMessage>();
                TextWriter console = Console.Out;
                var captured = new StringWriter();
                // Console output is copied to a StringWriter, and the real console still gets it.
                Console.SetOut(new Tee(console, captured));
                try
                {
                    UCSDK.ClickPay();
                    UCSDK.ClickSumitRole();
                    UCSDK.ClickShowPage();
                    // Five frames give the component time to receive the three SDK callbacks.
                    for (int i = 0; i < 5; i++) PlayerLoop.RunFrame(0.03f);
                }
                finally
                {
                    // The console is restored in finally, so later tests are not captured even if
                    // a call throws.
                    Console.SetOut(console);
                    UnityEngine.Object.Destroy(go);
                    PlayerLoop.RunFrame(0.03f);
                }
                string log = captured.ToString();
                // The 14-digit order id is taken from the pay log, and the cancel message must
                // name the same id.
                string order = Regex.Match(log, @"UCGameSdk.pay cpOrderId=(\d{14})").Groups[1].Value;
                Assert.Contains("用户取消支付：订单号=" + order, log);
                Assert.DoesNotContain("支付订单成功", log);
                Assert.Contains("指令执行成功：submitRoleData", log);
                Assert.Contains("打开指定页面回调：closed", log);
            }

            [Fact]
            public void AccountRecordIsWrittenEncryptedReadBackAndCleared()
            {
                AccountRecorder.WriteAccountInfo(new AccountInfo { account = "牧羊少年", password = "secret-1" });
                string path = Application.persistentDataPath + "/Accountinformation.txt";
                AccountInfo read = null;
                // The record may not be readable right after the write, so reading is retried up
                // to 50 times, 100 ms apart.
                for (int i = 0; i < 50 && read == null; i++)
                {
                    Thread.Sleep(100);
                    read = Read();
                }
                Assert.Equal("牧羊少年", read.account);
                Assert.Equal("secret-1", read.password);
                string stored = File.ReadAllText(path);
                Assert.DoesNotContain("secret-1", stored);
                // The file holds DES text made with the helper's key and IV, so decrypting it with
                // these shows the password.
                Assert.Contains("secret-1", NetCryptoHelper.DecryptDes(stored, NetCryptoHelper.Deskey, NetCryptoHelper.DesIv));
                AccountRecorder.Clear();
                // After Clear, reading gives null.
                Assert.Null(Read());
            }

            [Fact]
            public void DesRoundTripNeedsTheSameKeyAndIv()
            {
                const string text = "{\"account\":\"牧羊少年\",\"password\":\"p\"}";
                string cipher = NetCryptoHelper.EncryptDes(text, NetCryptoHelper.Deskey, NetCryptoHelper.DesIv);
                Assert.NotEqual(text, cipher);
                Assert.Equal(text, NetCryptoHelper.DecryptDes(cipher, NetCryptoHelper.Deskey, NetCryptoHelper.DesIv));
                // The same text and key with a different IV must give different cipher text.
                Assert.NotEqual(cipher, NetCryptoHelper.EncryptDes(text, NetCryptoHelper.Deskey, "otherIv1"));
                string wrongKey;
                // A wrong key may throw or may return other text. Both count as not getting the
                // text back.
                try { wrongKey = NetCryptoHelper.DecryptDes(cipher, "otherKey", NetCryptoHelper.DesIv); }
                catch (System.Security.Cryptography.CryptographicException) { wrongKey = null; }
                Assert.NotEqual(text, wrongKey);
            }

            [Fact]
            public void SetPanelOptionsDefaultWhenUnsavedAndOnlyOneCountsAsOn()
            {
                string key = "SettingsTests-" + Guid.NewGuid().ToString("N");
                // With nothing saved and no default given, the option reads as on.
                Assert.True(RecordSetPanelOption.GetBoolOption(key + "a"));
                Assert.False(RecordSetPanelOption.GetBoolOption(key + "b", false));
                PlayerPrefs.SetInt(key + "c", 0);
                PlayerPrefs.SetInt(key + "d", 2);
                // A saved 0 and a saved 2 both read as off, even when the default is true.
                Assert.False(RecordSetPanelOption.GetBoolOption(key + "c", true));
                Assert.False(RecordSetPanelOption.GetBoolOption(key + "d", true));
                RecordSetPanelOption.SetBoolOption(key + "a", false);
                // SetBoolOption stores false as 0.
                Assert.Equal(0, PlayerPrefs.GetInt(key + "a", 1));
                Assert.False(RecordSetPanelOption.GetBoolOption(key + "a", true));
            }

            [Fact]
            public void NetworkErrorsAreRetriedForFourSecondsBeforeTheDialog()
            {
                var connection = ComponentKit.Get<PomeloConnection>(MessageManager.Instance(), "m_pomeloConnection");
                var tasks = new TaskHelper(null);
                var manager = new NetWorkStateManager(connection);
                MethodInfo onError = typeof(NetWorkStateManager).GetMethod("OnNetWorkError", BindingFlags.NonPublic | BindingFlags.Instance);
                // The dialog counts only while a Text with its message is active in the hierarchy.
                Func<bool> dialog = () => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == "请检查网络，确定后重新连接服务器" && t.gameObject.activeInHierarchy);
                Action error = () =>
                {
                    onError.Invoke(manager, null);
                    tasks.Update();
                    // 0.95 s a frame: the fifth error comes before 4 s even where float time rounds up
                    PlayerLoop.RunFrame(0.95f);
                };
                // Five errors arrive at 0, 0.95, 1.9, 2.85 and 3.8 s. All fall within 4 s of the
                // first, so none shows the dialog.
                for (int i = 0; i < 5; i++)
                {
                    error();
                    Assert.False(dialog(), "dialog after " + (i + 1) + " errors");
                }
                // The sixth error, at 4.75 s, shows it.
                error();
                Assert.True(dialog());
                Button ok = UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == "Btn_sure" && b.gameObject.activeInHierarchy);
                // Pressing OK and letting a second pass means the next error is retried silently
                // again instead of showing the dialog.
                ok.onClick.Invoke();
                PlayerLoop.RunFrame(1f);
                error();
                Assert.False(dialog());
            }
        }
    }
}
