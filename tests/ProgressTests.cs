using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Daily sign-in, tasks, rank and the level-up reward.
    public class ProgressTests
    {
        /// <summary>
        /// Main ends in a slash so that button names can be appended to it; Days is the content
        /// that holds one row per sign-in day.
        /// </summary>
        const string Main = "Canvas/UI_Main(Clone)/";
        const string Days = "Canvas/UI_DailyPanel(Clone)/Bg/Scroll View/Viewport/Content";

        [Fact]
        public void DailySignInClaimsTheDayAndTheNextStartShowsTheStreak()
        {
            // prog_sign's streak of 5 is from 2024: a new year starts again at day 1. Day 1's
            // 500 wool lifts its 1000 to 1500, which still pays for a pasture move (1000).
            string first = Player.Run("wait 14\ntree Canvas/UI_DailyPanel(Clone)/Bg/Text\nclick " + Days + "/UI_Dailyprop(Clone)/daily\nwait 1\n"
                + "tree Canvas/UI_DailyPanel(Clone)/Bg/Text\ntree " + Main + "WhiteWoolframe\nclick " + Main + "Btn_Remove\nwait 1\nclick Canvas/UI_MovePasturePanel(Clone)/Bg/Btn_confirm\nwait 1\n"
                + "tree Canvas/UI_Message(Clone)\nquit\n", sid: "t-prog-sign");
            // The first tree of the label runs before the day is claimed and the second runs after
            // it.
            Assert.Contains("Text \"累计签到：0天\"", first);
            Assert.Contains("Text \"累计签到：1天\"", first);
            // After limits the search to the output of the WhiteWoolframe tree, so a 1500 printed
            // anywhere else cannot satisfy the check.
            Assert.Contains("Text \"1500\"", Player.After(first, "tree " + Main + "WhiteWoolframe"));
            // The server log is shared by every test in the run, so the account in the reply line
            // is what ties it to this test.
            Assert.Contains("-> wool.checkoutHandler.checkout 200 prog_sign", Player.ServerLog);
            Assert.Contains("是否要迁移牧场位置？", first);

            // This is a second start with the same session id, so the streak and the wool have to
            // come from the server rather than from the first process.
            string second = Player.Run("wait 10\nclick " + Main + "Btn_SignIn\nwait 1\ntree Canvas/UI_DailyPanel(Clone)/Bg\ntree " + Main + "WhiteWoolframe\nquit\n", sid: "t-prog-sign");
            Assert.Contains("累计签到：1天", second);
            // Exactly one node line is named Mask, so only day 1 is shown as claimed.
            Assert.Single(Regex.Matches(second, @"\n\s+Mask\r?\n"));
            // Only whitespace may precede the name, so skyNumer lines cannot match; no node named
            // exactly Numer prints a text.
            Assert.DoesNotMatch(@"\n\s+Numer """, second);
            Assert.Contains("Text \"1500\"", second);
        }

        [Fact]
        public void TaskPanelShowsTodaysQuestsAndClaimsAFinishedOne()
        {
            const string content = "Canvas/UI_TaskPanel(Clone)/Bg/Scroll View/Viewport/Content", row = content + "/UI_TaskInfo(Clone)";
            string output = Player.Run("wait 10\nclick " + Main + "Btn_Task\nwait 1\ntree " + content + "\nclick " + row + "/Bg/Btn_receive\nwait 1\n"
                + "tree " + row + "\nquit\n", sid: "t-prog-task");
            // parts[0] holds everything printed before the claim click, so the checks on it see
            // the list as first opened.
            string[] parts = output.Split("> click " + row);
            // Today's list has four quest rows.
            Assert.Equal(4, Regex.Matches(parts[0], "UI_TaskInfo\\(Clone\\)").Count);
            Assert.Matches(@"Text ""(\d+) / \d+""", parts[0]);
            Assert.Contains("Image_receive", parts[0]);
            Assert.Contains("-> wool.questHandler.finishQuest 200 prog_task", Player.ServerLog);
            // The last tree echo starts the output for the row after the claim: its receive image
            // is shown and its claim button is gone.
            string after = output.Substring(output.LastIndexOf("> tree"));
            Assert.Contains("Image_receive", after);
            Assert.DoesNotContain("Btn_receive", after);
        }

        [Fact]
        public void RankTabsSortTheirListsAndMarkTheOwnRow()
        {
            const string bg = "Canvas/UI_RankPanel(Clone)/Bg/";
            string output = Player.Run("wait 10\nclick " + Main + "Btn_Rank\nwait 1\ntree " + bg + "Panel_1\nclick " + bg + "Toggle_2\nwait 1\ntree " + bg + "Panel_2\n"
                + "click " + bg + "Toggle_3\nwait 1\ntree " + bg + "Panel_1\ntree " + bg + "Panel_3\nquit\n", sid: "t-prog-rank");
            // tabs[0] is the output before the first tree, and tabs[1] to tabs[4] are the four
            // trees in script order.
            string[] tabs = output.Split("> tree ");
            AssertOrder(tabs[1], "排行甲", "排行乙", "排行小羊");
            AssertOrder(tabs[2], "排行乙", "排行小羊", "排行甲");
            // Panel_1 is not found once the third toggle is chosen.
            Assert.Contains("no object", tabs[3]);
            AssertOrder(tabs[4], "排行甲", "排行小羊", "排行乙");
            // The own-row marker line is followed by one line and then the player's own name,
            // which marks the player's row.
            Assert.Matches(@"rankings_my\]\r?\n.*\r?\n\s+Text_name ""排行小羊""", tabs[4]);
        }

        [Fact]
        public void LevelUpRewardShowsTheGainsAndHidesTheReminder()
        {
            const string popup = "Canvas/UI_LvUpPopup(Clone)";
            string output = Player.Run("wait 10\nclick " + Main + "Slider_Exp/Btn_GetAward\nwait 1\ntree " + popup + "\nclick " + popup + "/Bg/Bg/Btn_sure\nwait 1\n"
                + "tree " + Main + "Slider_Exp\nquit\n", sid: "t-prog-lv");
            Assert.Contains("-> wool.upgradeAwardHandler.getRedeemedStatu 200 prog_lv {\"code\":200,\"result\":{\"IsRedeemed\":true}}", Player.ServerLog);
            Assert.Contains("-> wool.upgradeAwardHandler.redeem 200 prog_lv {\"code\":200,\"result\":{\"receivedLevel\":2", Player.ServerLog);
            // The lazy gap requires the sprite 1 row with 400 to come before the sprite 1001 row
            // with 1, with anything in between.
            Assert.Matches(@"\[sprite 1\]\r?\n\s+Text_count ""400""[\s\S]*?\[sprite 1001\]\r?\n\s+Text_count ""1""", output);
            Assert.Contains("升级获得羊毛：400", output);
            // Only the final Slider_Exp tree is searched; the reminder image is gone after the
            // reward is confirmed.
            Assert.DoesNotContain("Img_Award", output.Substring(output.LastIndexOf("> tree")));
        }

        static void AssertOrder(string text, params string[] names)
        {
            // Each name is looked up with its quotes, so "排行小羊" cannot match inside a longer
            // label.
            int[] at = names.Select(n => text.IndexOf("\"" + n + "\"")).ToArray();
            // Only the first three names are checked. A missing later name gives -1 and fails the
            // < test, and a missing first name fails the >= test.
            Assert.True(at[0] >= 0 && at[0] < at[1] && at[1] < at[2], string.Join(" ", names));
        }

        /// <summary>
        /// Initial must run first because Answer replies to a request the panel has already queued;
        /// the function returns the day rows for AssertDays.
        /// </summary>
        static Transform Daily(object status, int streak, bool claimable)
        {
            var panel = new UI_DailyPanel();
            panel.Initial();
            Answer("wool.checkoutHandler.getCheckoutStatus", status);
            Assert.Equal(streak, panel.signInNumber);
            Assert.Equal(claimable, panel.isSignIn);
            Assert.Equal("累计签到：" + streak + "天", Label(panel.Root, "Bg/Text"));
            return panel.Root.Find("Bg/Scroll View/Viewport/Content");
        }

        // Days before the streak are claimed, the streak's day has its button when claimable.
        static void AssertDays(Transform rows, int streak, bool claimable)
        {
            // For example, with streak 3 and claimable, rows 0 to 2 show their Mask and only row 3
            // shows its daily button.
            for (int i = 0; i < rows.childCount; i++)
            {
                Assert.Equal(i < streak, rows.GetChild(i).Find("Mask").gameObject.activeSelf);
                Assert.Equal(i == streak && claimable, rows.GetChild(i).Find("daily").gameObject.activeSelf);
            }
        }

        static JsonObject Status(int count, string last)
        {
            // The time is sent as a string, as the status reply has it.
            return new JsonObject { ["consequentCheckoutCount"] = count, ["lastCheckoutTime"] = last };
        }

        static JsonArray Rows(string field, params (string Name, int Value)[] rows)
        {
            // For example, Rows("exp", ("a", 100)) gives [{"nickName":"a","exp":100}].
            var a = new JsonArray();
            a.AddRange(rows.Select(r => (object)new JsonObject { ["nickName"] = r.Name, [field] = r.Value }));
            return a;
        }

        static string[] Names(Transform content)
        {
            return Enumerable.Range(0, content.childCount).Select(i => Label(content.GetChild(i), "Text_name")).ToArray();
        }

        static string Label(Transform t, string path)
        {
            // A missing path makes Find return null, so the test fails with a null reference.
            return t.Find(path).GetComponent<Text>().text;
        }

        // Answers the request queued for route with code 200 and result.
        static void Answer(string route, object result)
        {
            // Wraps result in the code and result envelope that the game reads.
            Queued.Answer(route, new JsonObject { ["code"] = 200, ["result"] = result });
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            [Fact]
            public void DailyPanelReadsTheStreakAndTheDayRule()
            {
                DateTime now = DateTime.Now;
                // A check-in period starts at the refresh hour: the minute before the current one
                // began belongs to the last period, even on the same date.
                DateTime lastPeriod = now.AddHours(-UI_DailyPanel.refreshTime).Date.AddHours(UI_DailyPanel.refreshTime).AddMinutes(-1);
                // For example, with a refresh hour of 5 and now at 03:00 on the 10th, now minus 5
                // hours is 22:00 on the 9th, its date plus 5 hours is 05:00 on the 9th, and one
                // minute earlier is 04:59 on the 9th. A streak survives only if that moment falls
                // in this year, so just after New Year the expected streak is 0.
                int streak = lastPeriod.Year == now.Year ? 3 : 0;

                // An empty status means the player never signed in: the streak is 0 and day 1 can
                // be claimed.
                Transform rows = Daily(new JsonArray(), 0, true);
                Assert.Equal(7, rows.childCount);
                Assert.Equal("第1天", Label(rows.GetChild(0), "skyNumer"));
                Assert.Equal("500个", Label(rows.GetChild(0), "Num"));
                Assert.Equal("第7天", Label(rows.GetChild(6), "skyNumer"));
                AssertDays(rows, 0, true);

                // A check-in a year ago resets the streak to 0 and can be claimed again.
                AssertDays(Daily(Status(3, now.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss")), 0, true), 0, true);
                // A check-in in the current period keeps the streak but cannot be claimed again.
                AssertDays(Daily(Status(3, now.ToString("yyyy-MM-dd HH:mm:ss")), 3, false), 3, false);
                // A check-in in the previous period keeps the streak, unless the year changed, and
                // can be claimed.
                AssertDays(Daily(Status(3, lastPeriod.ToString("yyyy-MM-dd HH:mm:ss")), streak, true), streak, true);
            }

            [Fact]
            public void DailyPanelTakesAConfigEndingInALineBreakAndReportsARefusedStatus()
            {
                // The shipped PropList has no final line break; the engine stand-in's cache of
                // loaded assets gives the panel one that has.
                var cache = (Dictionary<string, UnityEngine.Object>)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The cache key is the asset type and its path, joined by a bar.
                const string key = "UnityEngine.TextAsset|ConfigurationFiles/PropList";
                string text = ((TextAsset)Resources.Load("ConfigurationFiles/PropList", typeof(TextAsset))).text;
                // Other tests share the cache, so the replacement is written under its lock and
                // removed in finally.
                lock (cache) cache[key] = new TextAsset(text + "\r\n");
                try
                {
                    // The trailing line break must not add an empty eighth day.
                    Assert.Equal(7, Daily(new JsonArray(), 0, true).childCount);
                }
                finally
                {
                    lock (cache) cache.Remove(key);
                }

                new UI_DailyPanel().Initial();
                // A reply with code 500 and no result must put the no-response text into the
                // message panel.
                Queued.Answer("wool.checkoutHandler.getCheckoutStatus", "{\"code\":500}");
                Assert.Equal("服务器无响应", GameObject.Find("Canvas/UI_Message(Clone)/Bg/content").GetComponent<Text>().text);
            }

            // The progress reply comes before the reply that the reward is not yet claimed.
            [Fact]
            public void UnclaimedQuestBelowItsTargetKeepsItsProgressBar()
            {
                Task quest = Task.GetTaskInfo(1);
                var row = new UI_TaskInfo(quest, GameObject.Find("ProgressTests.Quests").transform);
                row.Initial();
                // Progress one short of the target keeps the quest unfinished.
                row.RefreshUI(quest.taskTotalValue - 1);
                Queued.Answer("wool.questHandler.questIsFinshed", new JsonObject { ["code"] = 200, ["result"] = new JsonObject { ["isRewarded"] = "0" } });
                // Comparing one tuple puts both flags into a failure message.
                Assert.Equal((true, false), (row.Root.Find("Bg/Image_state").gameObject.activeSelf, row.Root.Find("Bg/Btn_receive").gameObject.activeSelf));
            }

            // Another phone on the account claimed the reward first, then claims it there too.
            [Fact]
            public void LevelUpReminderComesBackWhenTheClaimIsRefused()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var main = new UIBase();
                // Points the base UI at the scene object, so the popup parented to it finds
                // Slider_Exp under main.Root.
                ComponentKit.Set(main, "_root", GameObject.Find("ProgressTests.Main").transform);
                var popup = new UI_PlayerLvUpPopup();
                ComponentKit.SetParent(popup, main);
                const string status = "wool.upgradeAwardHandler.getRedeemedStatu";
                try
                {
                    popup.Initial();
                    Answer(status, new JsonObject { ["IsRedeemed"] = true });
                    Transform award = main.Root.Find("Slider_Exp/Btn_GetAward");
                    award.GetComponent<Button>().onClick.Invoke();
                    // The button is disabled while the claim is pending.
                    Assert.False(award.GetComponent<Button>().enabled);
                    Queued.Answer("wool.upgradeAwardHandler.redeem", "{\"code\":500}");
                    // After the refusal the panel asks for the status again, and this reply
                    // restores the button and its animation.
                    Answer(status, new JsonObject { ["IsRedeemed"] = true });
                    Assert.True(award.GetComponent<Button>().enabled && award.GetComponent<Animator>().enabled);
                }
                finally
                {
                    // Release runs in finally so the popup does not stay on the shared scene for
                    // later tests.
                    popup.Release();
                }
            }

            [Fact]
            public void RankListsSortDescendingAndTheAttackTabBySum()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var panel = new UI_RankPanel();
                panel.Initial();
                Answer("wool.rankHandler.rankByExp", Rows("exp", ("a", 100), ("b", 3000), ("c", 1500), ("d", 50)));
                Answer("wool.rankHandler.rankByWool", new JsonArray());
                Answer("wool.rankHandler.rankByAttack", Rows("count(eventId)", ("a", 6), ("b", 3)));
                Answer("wool.rankHandler.rankBySteal", Rows("count(eventId)", ("b", 4), ("e", 1)));

                Transform exp = panel.Root.Find("Bg/Panel_1/Viewport/Content");
                // The experience list sorts descending: b 3000, c 1500, a 100, d 50.
                Assert.Equal(new[] { "b", "c", "a", "d" }, Names(exp));
                // b's 3000 experience is shown as 3, a level, which matches the table below where
                // 2219 experience reaches level 3.
                Assert.Equal("3", Label(exp.GetChild(0), "Text_value"));
                Assert.True(exp.GetChild(2).Find("Image_rank").gameObject.activeSelf);
                Assert.False(exp.GetChild(3).Find("Image_rank").gameObject.activeSelf);
                // The fourth row has no rank image and shows its place as a number.
                Assert.Equal("4", Label(exp.GetChild(3), "Text_num"));

                Transform fights = panel.Root.Find("Bg/Panel_3/Viewport/Content");
                // The attack tab sorts by attack plus steal: b 3 + 4 = 7, a 6 + 0 = 6, e 0 + 1 =
                // 1.
                Assert.Equal(new[] { "b", "a", "e" }, Names(fights));
                Assert.Equal("0", Label(fights.GetChild(2), "Text_value1"));

                // Opened again while closing: it stays, and a player gone from the new attack or
                // steal list counts none of them.
                panel.Hide();
                // The panel is reopened 0.25 s into closing, and the panel must not finish closing
                // afterwards.
                ComponentKit.Run(0.25f);
                panel.Display();
                Answer("wool.rankHandler.rankByAttack", Rows("count(eventId)", ("b", 3)));
                Answer("wool.rankHandler.rankBySteal", Rows("count(eventId)", ("b", 4)));
                ComponentKit.Run(0.75f);
                Assert.True(panel.Root.gameObject.activeSelf);
                Assert.Equal(new[] { "b", "a", "e" }, Names(fights));
                // a is missing from the new attack list and e from the new steal list, so both
                // counts read 0 while the row order stays b, a, e.
                Assert.Equal(("0", "0"), (Label(fights.GetChild(1), "Text_value1"), Label(fights.GetChild(2), "Text_value2")));
            }

            [Fact]
            public void LevelTableDoublesEveryTenLevels()
            {
                // LvNeedExp gives the experience from one level to the next, and ExpToLv sums
                // these steps.
                Assert.Equal(1071, Constant.LvNeedExp(1));
                Assert.Equal(2000, Constant.LvNeedExp(10));
                Assert.Equal(4000, Constant.LvNeedExp(20));
                Assert.Equal(1, Constant.ExpToLv(1070));
                Assert.Equal(2, Constant.ExpToLv(1071));
                Assert.Equal(2, Constant.ExpToLv(1071 + 1147));
                // 1071 + 1148 = 2219 is the first total at level 3, so LvNeedExp(2) is 1148.
                Assert.Equal(3, Constant.ExpToLv(1071 + 1148));
                // However large the experience, the level stops at 41.
                Assert.Equal(41, Constant.ExpToLv(int.MaxValue));
            }
        }
    }
}
