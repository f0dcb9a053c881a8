/*
 * Plays two game players at once against the shared server to check friends, chat and mail. Phone
 * keeps one player process open and feeds it commands line by line over standard input. It
 * collects everything printed, and a unique marker tree after each script shows where that
 * script's output ends. The tests take turns between two Phones, waiting for a broadcast line
 * printed by one player before acting with the other, and then check slices of each output and
 * Player.ServerLog. The nested Rules class calls panels and Constant helpers in-process instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Friends, chat and mail between two players signed in at once.
    public class SocialTests
    {
        /// <summary>
        /// Path prefixes inside the friends panel and of the first mail item, used to build click,
        /// type and tree commands.
        /// </summary>
        const string Panel = "Canvas/UI_FriendsPanel(Clone)/Bg";
        const string Search = Panel + "/Panel/SearchPanel";
        const string Apply = Panel + "/Panel/ApplyForPanel";
        const string FriendList = Panel + "/Panel/FriendsPanel";
        const string Row = FriendList + "/Scroll View/Viewport/Content/UI_Friend_Info(Clone)";
        const string Mail = "Canvas/UI_MailPanel(Clone)/Viewport/Content/UI_MailItem(Clone)";

        // A start driven line by line through its standard input, so that one player's steps can
        // wait for what the other player's start printed.
        sealed class Phone : IDisposable
        {
            /// <summary>
            /// The player process, and one buffer filled from both its standard output and error;
            /// marks numbers the end markers of Run.
            /// </summary>
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();
            int marks;

            public Phone(string sid)
            {
                ProcessStartInfo info = Player.StartInfo(sid);
                info.RedirectStandardInput = true;
                // UTF-8 without a byte order mark, so that no BOM is written in front of the first
                // command.
                info.StandardInputEncoding = new UTF8Encoding(false);
                process = Process.Start(info);
                // The handlers run on other threads, so appends and reads share a lock; a null
                // Data marks the end of a stream and is skipped.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            public string Output
            {
                get { lock (output) return output.ToString(); }
            }

            // Waits until the text is printed after position from.
            public void WaitFor(string text, int from = 0, int seconds = 40)
            {
                var clock = Stopwatch.StartNew();
                // Polls every 100 ms for an ordinal match at or after from, and fails with the
                // whole output once the seconds run out (40 by default).
                while (Output.IndexOf(text, from, StringComparison.Ordinal) < 0)
                {
                    if (clock.Elapsed.TotalSeconds > seconds) Assert.Fail("no \"" + text + "\" in:\n" + Output);
                    Thread.Sleep(100);
                }
            }

            // Runs the commands and returns what they printed.
            public string Run(string script)
            {
                // The output length before writing is the start of this script's text, so older
                // output cannot satisfy the wait.
                int from = Output.Length;
                // ++marks makes each marker unique, for example mark3 on the third call, so an
                // earlier marker's line cannot end this wait.
                string mark = "mark" + ++marks;
                process.StandardInput.Write(script.Trim() + "\ntree " + mark + "\n");
                process.StandardInput.Flush();
                // The player prints "no object" followed by the marker because no object has that
                // name; that line marks where the script's output ends.
                WaitFor("no object " + mark, from);
                string all = Output;
                return all.Substring(from, all.IndexOf("no object " + mark, from, StringComparison.Ordinal) - from);
            }

            // Signed in: the map's main screen is up.
            public void Ready()
            {
                var clock = Stopwatch.StartNew();
                // Matching "\nBtn_Friends" at the start of a line finds the printed node rather
                // than the echoed command, whose path has "/Btn_Friends"; each try waits 0.5
                // seconds, and the loop gives up after 60 seconds.
                while (!Run("wait 0.5\ntree Canvas/UI_Main(Clone)/Btn_Friends").Contains("\nBtn_Friends"))
                {
                    if (clock.Elapsed.TotalSeconds > 60) Assert.Fail("not signed in:\n" + Output);
                }
            }

            public void Dispose()
            {
                try
                {
                    // The process may already have exited, so an IOException from writing or
                    // closing is ignored; after 20 seconds the process and its children are
                    // killed.
                    process.StandardInput.Write("quit\n");
                    process.StandardInput.Close();
                }
                catch (IOException) { }
                if (!process.WaitForExit(20000)) process.Kill(true);
                process.Dispose();
            }
        }

        [Fact]
        public void FriendRequestsRefusedAgreedVisitedAndDeletedReachTheOtherPlayer()
        {
            // The request row in the apply list is named after the requester's nickname.
            string applyRow = Apply + "/Scroll View/Viewport/Content/社交甲";
            using var a = new Phone("t-soc-a1");
            using var b = new Phone("t-soc-a2");
            a.Ready();
            b.Ready();
            // Opened again while it closes, the panel stays.
            b.Run($"click Canvas/UI_Main(Clone)/Btn_Friends\nwait 1\nclick {Panel}/Btn_exit\nwait 0.2\nclick Canvas/UI_Main(Clone)/Btn_Friends\nwait 1\nclick {Panel}/ToggleGroup/Toggle_Apply");
            // An empty search comes first, so the message text must appear with no find request
            // sent; then the other player is found and added.
            string search = a.Run($@"click Canvas/UI_Main(Clone)/Btn_Friends
click {Panel}/ToggleGroup/Toggle_Search
click {Search}/Btn_search
tree Canvas/UI_Message(Clone)
type {Search}/InputField_ImportID 社交乙
click {Search}/Btn_search
wait 1
click {Search}/SearchInfo/Btn_add
wait 1
tree {Search}/SearchInfo");
            b.WaitFor("收到好友请求广播{\"nickName\":\"社交甲\",\"exp\":2500}");
            string refused = b.Run($"tree {Apply}\nclick {applyRow}/Btn_refuse\nwait 1\ntree {Apply}");
            a.WaitFor("收到好友同意或者拒绝的广播{\"nickName\":\"社交乙\",\"agreed\":\"false\"}");
            // The output length is taken before the second request, so the next wait cannot match
            // the first request's broadcast.
            int mark = b.Output.Length;
            // A search that finds no one leaves the shown player, whom the add button asks.
            a.Run($"click {Search}/Btn_search\nwait 1\ntype {Search}/InputField_ImportID 无此人\nclick {Search}/Btn_search\nwait 1\nclick {Search}/SearchInfo/Btn_add");
            b.WaitFor("收到好友请求广播", mark);
            string agreed = b.Run($"tree {Apply}\nclick {applyRow}/Btn_agree\nwait 1\nclick {Panel}/ToggleGroup/Toggle_Friends\ntree {FriendList}");
            a.WaitFor("收到好友同意或者拒绝的广播{\"nickName\":\"社交乙\",\"agreed\":\"true\"}");
            string friend = a.Run($@"wait 1
click {Panel}/ToggleGroup/Toggle_Friends
tree {Row}
click {Row}/Btn_message
tree Canvas/UI_OtherPastureInfo(Clone)/Bg/Text_Name
click {Row}/Btn_gps
wait 4
tree Canvas/UI_OtherPopup(Clone)/Image_nickname
click Canvas/UI_Main(Clone)/Btn_Friends
click {Row}/Btn_delete
tree Canvas/UI_Message(Clone)
click Canvas/UI_Message(Clone)/Bg/Btn_sure
wait 1
tree {FriendList}");
            b.WaitFor("收到好友同意或者拒绝的广播{\"nickName\":\"社交甲\",\"agreed\":\"delete\"}");
            string left = b.Run($"wait 0.5\ntree {FriendList}");
            string log = Player.ServerLog;

            Assert.Contains("content \"玩家ID不能为空！\"", Player.After(search, "tree Canvas/UI_Message(Clone)"));
            Assert.DoesNotContain("<- friend.friendHandler.find {\"nickName\":\"\"}", log);
            string found = Player.After(search, "tree " + Search + "/SearchInfo");
            Assert.Contains("TextID \"社交乙\"", found);
            Assert.Contains("Text_lv \"Lv.5\"", found);
            Assert.Contains("Text_tip \"已经申请\"", found);
            // Two applyFriend replies: the first add, and the add made after the failed search,
            // which still asks the player found before.
            Assert.Equal(2, Regex.Matches(log, "-> friend.friendHandler.applyFriend 200 soc_a1").Count);
            Assert.Contains("<- friend.friendHandler.find {\"nickName\":\"无此人\"}", log);

            Assert.Contains("Text_lv \"Lv.3\"", Player.After(refused, "tree " + Apply));
            // The Apply tree printed after the refusal must no longer list the requester.
            Assert.DoesNotContain("社交甲", Player.After(refused, "tree " + Apply, 1));
            Assert.Contains("Text_nickName \"社交甲\"", Player.After(agreed, "tree " + Apply));
            Assert.Contains("<- friend.friendHandler.agreeFriend {\"nickName\":\"社交甲\",\"agreed\":\"false\"}", log);
            Assert.Contains("<- friend.friendHandler.agreeFriend {\"nickName\":\"社交甲\",\"agreed\":\"true\"}", log);
            Assert.Contains("Text_nickName \"社交甲\"", Player.After(agreed, "tree " + FriendList));

            string row = Player.After(friend, "tree " + Row);
            Assert.Contains("Text_nickName \"社交乙\"", row);
            Assert.Contains("Text_lv \"Lv.5\"", row);
            Assert.Contains("在线", row);
            Assert.Contains("Text_Name \"社交乙\"", Player.After(friend, "tree Canvas/UI_OtherPastureInfo(Clone)/Bg/Text_Name"));
            Assert.Contains("Text \"社交乙\"", Player.After(friend, "tree Canvas/UI_OtherPopup(Clone)/Image_nickname"));
            Assert.Contains("content \"是否删除好友\"", Player.After(friend, "tree Canvas/UI_Message(Clone)"));
            Assert.Contains("-> friend.friendHandler.deleteFriend 200 soc_a1", log);
            Assert.DoesNotContain("UI_Friend_Info", Player.After(friend, "tree " + FriendList));
            Assert.DoesNotContain("UI_Friend_Info", left);
            Assert.Contains("Tip", left);
        }

        [Fact]
        public void ChatSendsFilteredWordsAndTheFriendReceivesThem()
        {
            string chat1 = Panel + "/ChatPanel/聊天丁";
            string chat2 = Panel + "/ChatPanel/聊天丙";
            using var c1 = new Phone("t-soc-c1");
            using var c2 = new Phone("t-soc-c2");
            c1.Ready();
            c2.Ready();
            // The first send has an empty input, and the single UI_Chat_My bubble and single send
            // request show that it sent nothing; the second holds words to filter.
            string mine = c1.Run($@"click Canvas/UI_Main(Clone)/Btn_Friends
click {Row}/Btn_chat
type {chat1}/Bg/InputField
click {chat1}/Bg/InputField/Btn_send
type {chat1}/Bg/InputField 你这个笨蛋 fuck😀
click {chat1}/Bg/InputField/Btn_send
wait 0.5
tree {chat1}");
            // The receiver's broadcast carries the already filtered text, the same text the
            // sender's bubble and the logged request show.
            c2.WaitFor("收到好友聊天的广播{\"nickName\":\"聊天丙\",\"msg\":\"你这个* *??\"");
            string theirs = c2.Run($@"click Canvas/UI_Main(Clone)/Btn_Friends
tree {Panel}/ToggleGroup/Toggle_Friends
tree {Row}/Btn_chat
click {Row}/Btn_chat
wait 0.5
tree {chat2}");
            string log = Player.ServerLog;

            Assert.Contains("Text_msg \"你这个* *??\"", mine);
            Assert.Single(Regex.Matches(mine, "UI_Chat_My"));
            Assert.Single(Regex.Matches(log, "<- chat.chatHandler.sendPrivateMessage \\{\"nickName\":\"聊天丁\""));
            Assert.Contains("<- chat.chatHandler.sendPrivateMessage {\"nickName\":\"聊天丁\",\"message\":\"你这个* *??\"}", log);
            // Before the chat is opened, the receiver's friends toggle shows a tip image and the
            // row's chat button shows the online sprite.
            Assert.Contains("Image_tip", Player.After(theirs, "tree " + Panel + "/ToggleGroup/Toggle_Friends"));
            Assert.Contains("friends_chat_online", Player.After(theirs, "tree " + Row + "/Btn_chat"));
            string bubble = Player.After(theirs, "tree " + chat2);
            Assert.Contains("UI_Chat_Other(Clone)", bubble);
            Assert.Contains("Text_msg \"你这个* *??\"", bubble);
        }

        [Fact]
        public void MailShowsTheLogAndTheLiveStealAndRevengeFindsTheThief()
        {
            string item = "Canvas/UI_ItemPanel(Clone)/Bg/Scroll View/Viewport/Content/101/Bg/Toggle";
            using var m1 = new Phone("t-soc-m1");
            using var m2 = new Phone("t-soc-m2");
            m1.Ready();
            m2.Ready();
            // Before any steal, the mail panel holds one logged item; pressing revenge on it asks
            // for pasture 0 and gets the hidden-target message.
            string before = m1.Run($"click Canvas/UI_Main(Clone)/Btn_Mail\nwait 1\ntree Canvas/UI_MailPanel(Clone)\nclick {Mail}/RevengeBtn\nwait 1\ntree Canvas/UI_Message(Clone)");
            // The second player reaches the first player's pasture through the friend's gps button
            // and uses item 101 on it.
            m2.Run($@"click Canvas/UI_Main(Clone)/Btn_Friends
click {Row}/Btn_gps
wait 4
click Canvas/UI_OtherPopup(Clone)/Btn_personal
wait 1.5
click {item}
click {item}/Btn_use");
            m1.WaitFor("收到偷取广播：{\"nickName\":\"邮件己\"");
            string after = m1.Run($"wait 0.5\ntree Canvas/UI_MailPanel(Clone)\nclick {Mail}/RevengeBtn\nwait 4\ntree Canvas/UI_OtherPopup(Clone)/Image_nickname");
            string log = Player.ServerLog;

            string logged = Player.After(before, "tree Canvas/UI_MailPanel(Clone)");
            Assert.Single(Regex.Matches(logged, "UI_MailItem"));
            Assert.Matches("enemyNickName \"隐身客\"\\s+propImage \\[sprite 201\\]\\s+attack \"袭击了\"\\s+damage \"50\"\\s+time \"03月07日 14:05\"\\s+ShieldImage", logged);
            Assert.Contains("<- wool.pastureHandler.getPastureById {\"pastureId\":\"0\"}", log);
            Assert.Contains("content \"复仇目标使用道具已隐藏，无法复仇\"", Player.After(before, "tree Canvas/UI_Message(Clone)"));

            string live = Player.After(after, "tree Canvas/UI_MailPanel(Clone)");
            Assert.Equal(2, Regex.Matches(live, "UI_MailItem").Count);
            // The live steal is the first item, index 0, ahead of the logged one, whose enemy name
            // follows later in the tree.
            Assert.Matches("UI_MailItem\\(Clone\\)\\[0\\]\\s+Bg\\s+enemyNickName \"邮件己\"\\s+propImage \\[sprite 101\\]\\s+attack \"偷取了\"\\s+damage \"100\"[\\s\\S]*隐身客", live);
            // Revenge on the steal asks for the thief's pasture id, 1806, and opens that player's
            // popup.
            Assert.Contains("<- wool.pastureHandler.getPastureById {\"pastureId\":\"1806\"}", log);
            Assert.Contains("Text \"邮件己\"", Player.After(after, "tree Canvas/UI_OtherPopup(Clone)/Image_nickname"));
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            /// <summary>
            /// Public and non-public instance members, for invoking the private OnChatMsg.
            /// </summary>
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            // In the position view the "2" set of main buttons is the one shown.
            [Fact]
            public void AChatFromANameWithNoRowShakesOnlyTheShownFriendsButton()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var main = new UI_Main(null);
                var friends = main.FindChild<UI_FriendsPanel>();
                Transform root = GameObject.Find("SocialTests.Main").transform;
                ComponentKit.Set(main, "_root", root);
                ComponentKit.Set(friends, "_root", new GameObject("SocialTests.Friends").transform);
                friends.Root.gameObject.SetActive(false);
                ComponentKit.Set(friends, "noApplyTip", new GameObject("SocialTests.NoApply"));
                var msgTip = new GameObject("SocialTests.MsgTip");
                msgTip.SetActive(false);
                ComponentKit.Set(friends, "msgTip", msgTip);
                GameInfo info = GameInfo.Instance();
                PageState page = info.curPageState;
                // The page state is set to the position view and restored in finally, since
                // GameInfo.Instance() is shared by the collection.
                info.curPageState = PageState.MY_POSITION;
                try
                {
                    typeof(UI_Main).GetMethod("OnChatMsg", Any).Invoke(main, new object[] { new JsonObject { ["nickName"] = "陌生人", ["msg"] = "在吗", ["time"] = "2026-12-14 10:00:00" } });
                    PlayerLoop.RunFrame(0.1f);
                    // The sender has no row, so only the shown Btn_Friends2 is rotated by the
                    // shake, while Btn_Friends stays at zero and the message tip turns on.
                    Assert.Equal((Vector3.zero, true, true), (root.Find("Btn_Friends").localEulerAngles, root.Find("Btn_Friends2").localEulerAngles != Vector3.zero, msgTip.activeSelf));
                }
                finally
                {
                    info.curPageState = page;
                    // The shake sequence is killed so that it does not keep running after the
                    // test's objects are dropped.
                    DG.Tweening.TweenExtensions.Kill(ComponentKit.Get<DG.Tweening.Sequence>(friends, "seq"));
                    ComponentKit.Drop(root.gameObject, friends.Root.gameObject, msgTip);
                }
            }

            [Fact]
            public void ChatReopenedWhileClosingStaysAndAFailedSendIsReported()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var chat = new UI_ChatPanel("聊天戊", GameObject.Find("SocialTests.Chats").transform);
                chat.Initial();
                chat.Display();
                ComponentKit.Run(0.5f);
                // Hiding starts the closing animation, and after one frame the panel is displayed
                // again; it must end active at full scale.
                chat.Hide();
                PlayerLoop.RunFrame(0.1f);
                chat.Display();
                ComponentKit.Run(0.5f);
                Assert.Equal((true, 1f), (chat.Root.gameObject.activeSelf, chat.Root.Find("Bg").localScale.x));
                chat.Root.Find("Bg/InputField").GetComponent<InputField>().text = "在吗";
                chat.Root.Find("Bg/InputField/Btn_send").GetComponent<Button>().onClick.Invoke();
                // A code 500 reply to the send must show the failure text in the message box.
                Queued.Answer("chat.chatHandler.sendPrivateMessage", "{\"code\":500}");
                Assert.Equal("消息发送失败", GameObject.Find("Canvas/UI_Message(Clone)/Bg/content").GetComponent<Text>().text);
                ComponentKit.Drop(chat.Root.parent.gameObject);
            }

            [Fact]
            public void SensitiveWordsBecomeOneStarEach()
            {
                // Each matched word becomes a single star whatever its length, in Chinese and in
                // English, and text with no listed word comes back unchanged.
                Assert.Equal("你这个*", Constant.SensitiveWords("你这个笨蛋"));
                Assert.Equal("*和*，*", Constant.SensitiveWords("傻瓜和混蛋，笨蛋"));
                Assert.Equal("* you *!", Constant.SensitiveWords("fuck you shit!"));
                Assert.Equal("今天天气不错", Constant.SensitiveWords("今天天气不错"));
            }

            [Fact]
            public void ExpToLvSpendsEachLevelsNeedInTurnUpToLevel41()
            {
                // 1070 is still level 1 and 1071 is level 2, so level 1 needs 1071; int.MaxValue
                // shows that the level stops at 41.
                Assert.Equal(1, Constant.ExpToLv(0));
                Assert.Equal(1, Constant.ExpToLv(1070));
                Assert.Equal(2, Constant.ExpToLv(1071));
                Assert.Equal(3, Constant.ExpToLv(2500));
                Assert.Equal(5, Constant.ExpToLv(6000));
                Assert.Equal(41, Constant.ExpToLv(int.MaxValue));
            }

            [Fact]
            public void MailMsgFromPushFieldsNamesTheKindAndShortensTheTime()
            {
                // The arguments are the enemy nickname, the prop id, the damage, the time text and
                // the operator's pasture id.
                MailMsg steal = new MailMsg("邮件己", 101, 100, "2026-12-13 18:03:42", 1806);
                Assert.Equal("邮件己", steal.enemyNickName);
                Assert.Equal(100, steal.damageNum);
                Assert.Equal(1806, steal.operatorPastureId);
                // The time keeps month, day, hours and minutes, and drops the year and seconds.
                Assert.Equal("12月13日 18:03", steal.time);
                // Prop id 101 gives a Personal type and 201 a Pasture type; the image path ends in
                // the prop id.
                Assert.Equal(PropType.Personal, steal.type);
                Assert.Equal("Textures/PropertyImage/101", steal.propImagePath);

                MailMsg attack = new MailMsg("隐身客", 201, 50, "2024-03-07 14:05:00", 0);
                Assert.Equal(PropType.Pasture, attack.type);
                Assert.Equal("03月07日 14:05", attack.time);
            }
        }
    }
}
