/*
 * Checks stealing wool from and attacking other pastures, end to end through scripted player runs
 * and in-process against the item panel, the aim game and the range check. Player runs tap a named
 * pasture, use an item from the item panel's slots, then match the printed UI tree, sounds and the
 * server log from Player.Replies. Rules reaches private fields and methods by reflection to wire
 * panels together without a scene, and restores the GameInfo and GPS state it changes.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Shearing;
using UnityEngine;
using Xunit;

namespace Shearing.Tests
{
    // Steal and attack: the item panel, the range check and the aim game.
    public class CombatTests
    {
        /// <summary>
        /// Flags for reaching private and public instance fields and methods by reflection.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Item slots are children named by item id, 101 in steals and 201 in attacks.
        /// </summary>
        const string Slot = "Canvas/UI_ItemPanel(Clone)/Bg/Scroll View/Viewport/Content/";

        /// <summary>
        /// A pasture at (lon, lat) with all five buildings at level 1; the range test moves it by
        /// offsetting lon and lat.
        /// </summary>
        static Pasture NewPasture(int lv, float lon, float lat)
        {
            return new Pasture(lv, "p", new Vector2(lon, lat), 0, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 9);
        }

        // 沸羊羊 is beyond a level-1 player's view; 小红帽 is within it and has wool to lose.
        [Fact]
        public void StealIsRefusedOutOfViewAndTakesWoolWithAnItemInView()
        {
            // The first target only yields the out-of-view message; the second gets item 101 used
            // on it.
            string output = Player.Run("wait 13\ntap MapTerrain/PastureParent/沸羊羊\nwait 1\nclick Canvas/UI_OtherPopup(Clone)/Btn_personal\n" +
                "wait 0.3\ntree Canvas/UI_Message(Clone)\ntap MapTerrain/PastureParent/小红帽\nwait 1\nclick Canvas/UI_OtherPopup(Clone)/Btn_personal\n" +
                "wait 1.5\nclick " + Slot + "101/Bg/Toggle\nwait 0.5\nclick " + Slot + "101/Bg/Toggle/Btn_use\nwait 3.5\ntree Canvas\nquit\n", sid: "t-combat-steal");
            Assert.Contains("content \"超出视野范围！\"", output);
            Assert.Matches("101\\s+Bg \\[sprite home_ltemTooltip_box\\]\\s+Text \"1\"", output);
            // The steal raises the own wool to 1100 and the tip shows 100 taken, with one item 101
            // left.
            Assert.Matches("WhiteWoolframe\\s+Text \"1100\"", output);
            Assert.Matches("UI_DataTip\\(Clone\\)\\s+1\\s+num \"100\"", output);
            string replies = string.Join("\n", Player.Replies("combat_thief"));
            Assert.Contains("-> wool.pastureHandler.steal 200 combat_thief {\"code\":200,\"result\":[{\"objectId\":1,\"count\":1100},{\"objectId\":101,\"count\":1}", replies);
            // One steal request only: the out-of-view tap never reached the server.
            Assert.Single(Regex.Matches(replies, "pastureHandler.steal "));
        }

        // 喜羊羊 is shielded; 灰太狼 is damaged. The shot comes when the pointer (45° → -45° in 1.5 s)
        // is near 11°: inside windows 0 {-6,24} and 2 {2,32}, outside window 1 {-34,-4}.
        [Fact]
        public void AttackIsRefusedOnAShieldAndTheAimGameHitsOrMissesByItsWindow()
        {
            // Switches to the pasture view first, then attacks: the shielded target gives a
            // message, and the damaged one starts the aim game with item 201.
            string output = Player.Run("wait 13\nclick Canvas/UI_Main(Clone)/Btn_ChangeView\nwait 4\ntap MapTerrain/PastureParent/喜羊羊\nwait 1\n" +
                "click Canvas/UI_OtherPopup(Clone)/Btn_pasture\nwait 0.3\ntree Canvas/UI_Message(Clone)\ntap MapTerrain/PastureParent/灰太狼\nwait 1\n" +
                "click Canvas/UI_OtherPopup(Clone)/Btn_pasture\nwait 1.5\nclick " + Slot + "201/Bg/Toggle\nwait 0.5\nclick " + Slot + "201/Bg/Toggle/Btn_use\n" +
                "wait 0.5\ntree Canvas/UI_AttackGame(Clone)/Range\nclick Canvas/UI_AttackGame(Clone)/AimBg\nwait 0.5\ntree Canvas/UI_AimFailed(Clone)\n" +
                "wait 1.5\ntree Canvas/UI_DataTip(Clone)\ntree " + Slot + "201\nquit\n", sid: "t-combat-attack");
            Assert.Contains("content \"防护罩保护！\"", output);
            // Range prints children 0, 1 and 2 as indented lines; the window in play is taken as
            // the one whose line has nothing after its name, and Single fails unless exactly one
            // does.
            Match range = Regex.Match(output, "\nRange\r?\n  0(.*)\n  1(.*)\n  2(.*)\n");
            int window = new[] { 1, 2, 3 }.Single(i => range.Groups[i].Value.Trim() == "") - 1;
            string replies = string.Join("\n", Player.Replies("combat_gunner"));
            Assert.Contains("-> wool.pastureHandler.getPastureById 200 combat_gunner {\"code\":200,\"result\":{\"id\":3,", replies);
            // A miss is expected only in window 1: the item is spent through consumeObject, no
            // attack is sent and only the failure panel appears.
            if (window == 1)
            {
                Assert.Contains("-> wool.shopHandler.consumeObject 200 combat_gunner {\"code\":200,\"result\":{\"objectId\":201,\"count\":1}}", replies);
                Assert.DoesNotContain("pastureHandler.attack", replies);
                Assert.Contains("\nUI_AimFailed(Clone)", output);
                Assert.DoesNotContain("\nUI_DataTip(Clone)", output);
            }
            else
            {
                // A hit sends the attack, bringing the own wool to 1010, and the tip lists 10 and
                // 30.
                Assert.Contains("-> wool.pastureHandler.attack 200 combat_gunner {\"code\":200,\"result\":[{\"objectId\":1,\"count\":1010},{\"objectId\":201,\"count\":1}", replies);
                Assert.DoesNotContain("consumeObject", replies);
                Assert.Matches("\nUI_DataTip\\(Clone\\)\\s+1\\s+num \"10\"\\s+2\\s+num \"30\"", output);
                Assert.DoesNotContain("\nUI_AimFailed(Clone)", output);
            }
            // Either way slot 201 shows one left.
            Assert.Matches("\n201\\s+Bg \\[sprite home_ltemTooltip_box3\\]\\s+Text \"1\"", output);
        }

        // A level-10 thief has all three in view: 懒羊羊 has 5 wool (2002), 沸羊羊 a HerdingDog (900),
        // 喜羊羊 a shield (2001, the item is spent). Polled every 0.6 s from the item's use.
        [Fact]
        public void StealIsRefusedOnLowWoolADogAndAShield()
        {
            // Ten checks 0.6 s apart follow each use, covering 6 s of the steal windows, the
            // message and the effect sound.
            string poll = string.Concat(Enumerable.Repeat("wait 0.6\ntree Canvas/UI_StealOut(Clone)\ntree Canvas/UI_StealFailed(Clone)\ntree Canvas/UI_Message(Clone)\ntree Audio Source/Effect Source\n", 10));
            string output = Player.Run("wait 13\n" + string.Concat(new[] { "懒羊羊", "沸羊羊", "喜羊羊" }.Select(t => "tap MapTerrain/PastureParent/" + t +
                "\nwait 1\nclick Canvas/UI_OtherPopup(Clone)/Btn_personal\nwait 1.5\nclick " + Slot + "101/Bg/Toggle\nwait 0.5\nclick " + Slot + "101/Bg/Toggle/Btn_use\n" + poll)) +
                "tree " + Slot + "101\nquit\n", sid: "t-refuse-steal").Replace("\r", "");
            // The output echoes each command after "> ", so splitting on the tap command gives one
            // part per target; Skip(1) drops the boot part.
            string[] steals = output.Split("> tap MapTerrain/PastureParent/").Skip(1).ToArray();
            Assert.True(steals.Length == 3, output);
            // Each part is labelled by what it showed, so each refusal must show its own window
            // and none of the others.
            string[] shown = steals.Select(s => (s.Contains("\nUI_StealOut(Clone)\n") ? "out " : "") + (s.Contains("\nUI_StealFailed(Clone)\n") ? "dog " : "") + (s.Contains("content \"捣乱失败！\"") ? "fail" : "")).ToArray();
            Assert.Equal(new[] { "out ", "dog ", "fail" }, shown);
            Assert.Contains("Effect Source [audio 山穷水尽]", steals[0]);
            Assert.Contains("Effect Source [audio 狗叫]", steals[1]);
            foreach (string s in steals.Take(2))
            {
                // The text after the last poll must show both steal windows gone, so they close
                // within the 6 s.
                string last = s.Substring(s.LastIndexOf("> wait 0.6"));
                Assert.Contains("no object Canvas/UI_StealOut(Clone)\n> tree Canvas/UI_StealFailed(Clone)\nno object", last);
            }
            // After all three steals, slot 101 still lists 2.
            Assert.Matches("\n101\\s+Bg \\[sprite home_ltemTooltip_box\\]\\s+Text \"2\"", steals[2]);
            // The server codes, in tap order.
            Assert.Equal(new[] { "2002", "900", "2001" }, Regex.Matches(string.Join("\n", Player.Replies("refuse_thief")), "pastureHandler\\.steal (\\d+) ").Select(m => m.Groups[1].Value));
        }

        // 懒羊羊's pasture and wall are both destroyed: the attack stops after GET_PASTUREINFO.
        [Fact]
        public void AttackOnAFullyDestroyedPastureIsCalledOff()
        {
            // The item is chosen but the aim game never opens, and neither attack nor
            // consumeObject is sent, so item 201 stays at 2.
            string output = Player.Run("wait 13\nclick Canvas/UI_Main(Clone)/Btn_ChangeView\nwait 4\ntap MapTerrain/PastureParent/懒羊羊\nwait 1\nclick Canvas/UI_OtherPopup(Clone)/Btn_pasture\n" +
                "wait 1.5\nclick " + Slot + "201/Bg/Toggle\nwait 0.5\nclick " + Slot + "201/Bg/Toggle/Btn_use\nwait 1\ntree Canvas/UI_Message(Clone)\n" +
                "tree Canvas/UI_AttackGame(Clone)\ntree " + Slot + "201\nquit\n", sid: "t-refuse-attack");
            Assert.Contains("content \"小主，对方牧场完全损坏，已经很惨啦，手下留情\"", output);
            Assert.Contains("no object Canvas/UI_AttackGame(Clone)", output);
            Assert.Matches("\n201\\s+Bg \\[sprite home_ltemTooltip_box3\\]\\s+Text \"2\"", output);
            string replies = string.Join("\n", Player.Replies("refuse_gunner"));
            Assert.Contains("-> wool.pastureHandler.getPastureById 200 refuse_gunner {\"code\":200,\"result\":{\"id\":5,\"nickName\":\"懒羊羊\"", replies);
            Assert.DoesNotContain("pastureHandler.attack", replies);
            Assert.DoesNotContain("consumeObject", replies);
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            // 800 has no honest way to arise from the client: answered in-process.
            [Fact]
            public void StealRefusedAsBadDataShowsDataError()
            {
                var panel = new UI_ItemPanel(null);
                // Without a scene the UI tree is wired by hand through private fields: the panel's
                // parent's parent holds a UI_MyGPS, with a root transform, in its child list.
                UIBase mid = new UIBase(), top = new UIBase();
                var gps = new UI_MyGPS(null);
                FieldInfo parent = typeof(UIBase).GetField("parent", Any);
                parent.SetValue(panel, mid);
                parent.SetValue(mid, top);
                typeof(UIBase).GetField("childUIList", Any).SetValue(top, new System.Collections.Generic.List<UIBase> { gps });
                typeof(UIBase).GetField("_root", Any).SetValue(gps, new GameObject("gps").transform);
                // A GameObject named Line exists for the call and is destroyed in finally.
                var line = new GameObject("Line");
                panel.animShaderObj = new GameObject("shader");
                var target = new GameObject("target").AddComponent<PastureController>();
                target.pasture = NewPasture(1, 0, 0);
                typeof(UI_ItemPanel).GetField("pastureController", Any).SetValue(panel, target);
                try
                {
                    // The private steal request is invoked with a steal item, and Queued.Answer
                    // then feeds code 800 as the steal reply.
                    typeof(UI_ItemPanel).GetMethod("StealWoolMsg", Any).Invoke(panel, new object[] { new UI_Item { property = new Property(PropertyID.Worm, 1) } });
                    Queued.Answer("wool.pastureHandler.steal", "{\"code\":800}");
                    // Code 800 must show the data-error message and hide the shader object.
                    Assert.Equal("数据错误", GameObject.Find("Canvas/UI_Message(Clone)/Bg/content").GetComponent<UnityEngine.UI.Text>().text);
                    Assert.False(panel.animShaderObj.activeSelf);
                }
                finally
                {
                    Object.Destroy(line);
                }
            }

            [Fact]
            public void AimShowsEachOfTheThreeWindowsAndHitsOnlyInsideTheShownOne()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var panel = new UI_ItemPanel(null);
                // The aim game is the item panel's child and is initialised directly.
                var game = panel.FindChild<UI_AttackGame>();
                game.Initial();
                panel.animShaderObj = new GameObject("shader");
                var target = new GameObject("target").AddComponent<PastureController>();
                target.pasture = NewPasture(1, 0, 0);
                typeof(UI_ItemPanel).GetField("pastureController", Any).SetValue(panel, target);
                var item = new UI_Item { property = new Property(PropertyID.Mortar, 1) };
                typeof(UI_AttackGame).GetField("item", Any).SetValue(game, item);
                FieldInfo curRangeIndex = typeof(UI_AttackGame).GetField("curRangeIndex", Any);
                var shown = new System.Collections.Generic.HashSet<int>();
                // Sixty draws: each must enable the image of exactly the window stored in
                // curRangeIndex, and all three windows must occur.
                for (int i = 0; i < 60; i++)
                {
                    game.ShowPoint(item);
                    int n = (int)curRangeIndex.GetValue(game);
                    Assert.Equal(new[] { n }, Enumerable.Range(0, 3).Where(k => game.Root.Find("Range/" + k).GetComponent<UnityEngine.UI.Image>().enabled));
                    shown.Add(n);
                }
                Assert.Equal(3, shown.Count);
                // The pointer tween is killed so it does not move the angles set below.
                DG.Tweening.TweenExtensions.Kill((DG.Tweening.Tween)typeof(UI_AttackGame).GetField("aimTween", Any).GetValue(game));
                GameInfo info = GameInfo.Instance();
                Pasture mine = info.myPasture;
                // The own pasture is swapped for a level 1 one and restored in finally.
                info.myPasture = NewPasture(1, 0, 0);
                // window, pointer angle, hit: windows {-6,24}, {-34,-4}, {2,32}; z above 45 reads as negative
                var cases = new (int, float, bool)[]
                {
                    (0, -5.9f, true), (0, 23.9f, true), (0, -7f, false), (0, 25f, false),
                    (1, 326.1f, true), (1, 355.9f, true), (1, 325f, false), (1, 357f, false), (1, 0f, false),
                    (2, 2.1f, true), (2, 31.9f, true), (2, 1f, false), (2, 33f, false), (2, 45f, false),
                };
                try
                {
                    foreach (var (window, angle, hit) in cases)
                    {
                        // A hit leaves the game active and a miss hides it, so each case starts
                        // active again.
                        game.Root.gameObject.SetActive(true);
                        // Window and angle are set directly instead of coming from ShowPoint and
                        // the tween.
                        curRangeIndex.SetValue(game, window);
                        game.point.transform.localEulerAngles = new Vector3(0, 0, angle);
                        game.OnBtnAimClick();
                        Assert.True(hit == game.Root.gameObject.activeSelf, "window " + window + " angle " + angle);
                    }
                }
                finally
                {
                    info.myPasture = mine;
                }
            }

            // Out of range = outside a square of (radius × 1223 m + 150 m) Mercator metres: the pasture
            // level's radius around the own pasture in the pasture view, the player level's around the GPS
            // fix in the position view (level 1: 0.5).
            [Fact]
            public void RangeIsASquareAroundThePastureOrThePlayerByLevel()
            {
                // Level 1's radius of 0.5 gives 0.5 × 1223 + 150 = 761.5 m of half-side.
                const float lon = 121.4737f, lat = 31.2304f;
                var ui = new UI_PastureUICtrl(null);
                MethodInfo calculate = typeof(UI_PastureUICtrl).GetMethod("CalculateDistance", Any);
                System.Func<float, float, bool> outOfRange = (dLon, dLat) => (bool)calculate.Invoke(ui, new object[] { NewPasture(1, lon + dLon, lat + dLat) });
                GameInfo info = GameInfo.Instance();
                GPSSystem gps = GPSSystem.Instance();
                FieldInfo gpsLon = typeof(GPSSystem).GetField("longitude", Any), gpsLat = typeof(GPSSystem).GetField("latitude", Any);
                // State shared with other tests, restored in finally.
                var saved = (info.curPageState, info.myPasture, gpsLon.GetValue(gps), gpsLat.GetValue(gps));
                try
                {
                    // Pasture view: the square is centred on the own level 1 pasture.
                    info.curPageState = PageState.MY_PASTURE;
                    info.myPasture = NewPasture(1, lon, lat);
                    Assert.False(outOfRange(0.017f, 0));
                    // Offsets on both axes at once stay inside, as a square allows.
                    Assert.False(outOfRange(-0.017f, 0.0145f));
                    Assert.True(outOfRange(0.0185f, 0));
                    Assert.True(outOfRange(0, -0.0165f));
                    // A level 2 pasture widens the square, so the 0.0185 that failed at level 1 is
                    // now in range.
                    info.myPasture = NewPasture(2, lon, lat);
                    Assert.False(outOfRange(0.0185f, 0));

                    // Position view: the centre is the GPS fix, 0.1° east of the pasture's
                    // longitude, and the player level's radius applies.
                    info.curPageState = PageState.MY_POSITION;
                    gpsLon.SetValue(gps, lon + 0.1f);
                    gpsLat.SetValue(gps, lat);
                    // 0.0065° of longitude from the fix is inside the 761.5 m half-side, and
                    // 0.0072° is outside.
                    Assert.False(outOfRange(0.1065f, 0.005f));
                    Assert.True(outOfRange(0.1072f, 0));
                    // This offset was inside in the pasture view but lies 0.083° from the fix
                    // here.
                    Assert.True(outOfRange(0.017f, 0));
                }
                finally
                {
                    (info.curPageState, info.myPasture) = (saved.Item1, saved.Item2);
                    // The GPS fields are private, so they are restored by reflection.
                    gpsLon.SetValue(gps, saved.Item3);
                    gpsLat.SetValue(gps, saved.Item4);
                }
            }
        }
    }
}
