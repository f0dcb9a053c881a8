/*
 * Drives the game end to end and checks map behaviour from the text it prints. Each test in
 * MapTests passes Player.Run a newline-separated script of commands, ending in quit, plus a
 * session id. It then slices the returned text with Player.After and matches tree dumps, sprite
 * names and texts, along with the request lines in Player.ServerLog. The nested Rules class runs
 * in-process in the "Engine" collection instead. It builds controllers directly, sets private
 * fields through ComponentKit or reflection, and answers queued requests with Queued.Answer.
 * Shared singletons (GameInfo, GPSSystem, the current culture) are saved first and put back in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Mapbox.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;
using Xunit;

namespace Shearing.Tests
{
    // The map: tiles, zoom and camera, pastures, debris, shear, popup, view switch, move.
    public class MapTests
    {
        /// <summary>
        /// Path prefix of the pasture objects, which are named by their pasture's name; tests
        /// append a name and, optionally, a child path.
        /// </summary>
        const string Pastures = "MapTerrain/PastureParent/";
        /// <summary>
        /// Path of the main UI canvas; its buttons are reached by appending "/Btn_…".
        /// </summary>
        const string Main = "Canvas/UI_Main(Clone)";

        /// <summary>
        /// Returns the distinct zoom levels of the tile lines in a tree dump, in order of first
        /// appearance, joined by commas.
        /// </summary>
        static string Tiles(string block)
        {
            // Only lines starting with exactly two spaces and a zoom of 10 to 19 count. For
            // example, lines "  16/54881/26778" and "  15/27440/13389" give "16,15".
            return string.Join(",", Regex.Matches(block, @"^  (1\d)/\d+/\d+", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Distinct());
        }

        [Fact]
        public void TilesAroundTheScreenCentreLoadAfterTheGpsFix()
        {
            // Waits 11 seconds, then dumps the map tree once.
            string output = Player.Run("wait 11\ntree MapTerrain\nquit\n", sid: "t-map-view");
            string tree = Player.After(output, "tree MapTerrain");
            // The pattern accepts x from 54876 to 54886 (11 values) and y from 26775 to 26781 (7
            // values). The second alternative covers 26780 and 26781, which the first class stops
            // short of. The 77 lines are therefore the whole 11 × 7 window, if each tile appears
            // once.
            Assert.Equal(77, Regex.Matches(tree, @"^  16/(5487[6-9]|5488[0-6])/2677[5-9]|^  16/(5487[6-9]|5488[0-6])/2678[01]", RegexOptions.Multiline).Count);
            // Every tile line in the dump is at zoom 16; no other level is loaded alongside.
            Assert.Equal("16", Tiles(tree));
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public void NearbyPasturesShowWithLevelDamageAndShield()
        {
            // Dumps two named pastures, so each can be checked in its own slice.
            string output = Player.Run("wait 11\ntree " + Pastures + "观景小羊\ntree " + Pastures + "靶子小羊\nquit\n", sid: "t-map-view");
            string mine = Player.After(output, "tree " + Pastures + "观景小羊"), target = Player.After(output, "tree " + Pastures + "靶子小羊");
            // Sprite names are compared verbatim.
            Assert.Contains("pastureSprite [sprite 1_2_1_1]", mine);
            Assert.Contains("pastureSprite [sprite 1_2_2_0]", target);
            Assert.Contains("cityWallSprite_up [sprite 3_1_1_3]", target);
            // The target's Sprites node must hold Main and then Shield, directly one after the
            // other.
            Assert.Contains("\n  Sprites\n    Main\n    Shield\n", target);
            // The nearby-pasture request was answered with 200 in this session, and its reply
            // names the target pasture.
            Assert.Matches("getNearbyPasture 200 map_view .*靶子小羊", Player.ServerLog);
        }

        [Fact]
        public void DragPansAndPinchingOutZoomsTheMapOut()
        {
            // Five separate pinch steps of 0.1 each.
            string pinch = string.Concat(Enumerable.Repeat("pinch 0.1\n", 5));
            // Pans 300 px left, dumps the map, switches view, pinches, and dumps the map again.
            string output = Player.Run("wait 11\ndrag 640 360 340 360\nwait 1\ntree MapTerrain\nclick " + Main + "/Btn_ChangeView\nwait 4\n" + pinch + "wait 1\ntree MapTerrain\nquit\n", sid: "t-map-view");
            // Uses the last "> tree MapTerrain" to split the output, so the text before it holds
            // only the dump taken after the pan.
            int second = output.LastIndexOf("> tree MapTerrain");
            // x 54887 lies one column east of the initial window tested above (up to 54886), so
            // dragging left brought in tiles to the east.
            Assert.Contains("16/54887/26778", output.Substring(0, second));
            // After pinching out, the second dump holds zoom-15 tiles only.
            Assert.Equal("15", Tiles(output.Substring(second)));
        }

        // The visible-area mask, drawn each frame (its material's values on the camera's line): around
        // the player (below level 10: half a zone), who moves left on the screen with a pan; then
        // around the level-2 pasture (2.5 zones) from the same camera height in the pasture view.
        [Fact]
        public void TheMaskCirclesThePlayerAndInThePastureViewThePasture()
        {
            // Takes three camera dumps: at start, after a 300 px pan, and in the pasture view.
            string output = Player.Run("wait 11\ntree Main Camera\ndrag 640 360 340 360\nwait 1\ntree Main Camera\nclick " + Main + "/Btn_ChangeView\nwait 4\ntree Main Camera\nquit\n", sid: "t-map-view");
            // Captures CenterX, CenterY, RectHalfWidth and CircleRadius from each dump line;
            // _Aspect is matched but not kept.
            float[][] masks = Regex.Matches(output, @"^Main Camera \[material MapMaskMaterial _CenterX (\S+) _CenterY (\S+) _Aspect \S+ _RectHalfWidth (\S+) _CircleRadius ([^\]]+)\]", RegexOptions.Multiline)
                .Select(m => Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value)).ToArray()).ToArray();
            // One mask per camera dump.
            Assert.Equal(3, masks.Length);
            Assert.Equal(new[] { 0.5f, 0.5f }, masks[0].Take(2));
            // On a 1280-wide screen, as the 640 360 centre used in these scripts suggests, a 300
            // px drag moves the centre to about 0.5 − 300/1280 ≈ 0.27.
            Assert.InRange(masks[1][0], 0.25f, 0.3f);
            // In the pasture view the mask is centred on the screen again.
            Assert.Equal(new[] { 0.5f, 0.5f }, masks[2].Take(2));
            // The pasture-view half-width is five times the first one, compared to one decimal
            // place.
            Assert.Equal(5, masks[2][2] / masks[0][2], 1);
            // CircleRadius keeps the same ratio to RectHalfWidth in all three masks, so the circle
            // scales with the rectangle.
            Assert.All(masks, m => Assert.Equal(1.38f, m[3] / m[2], 2));
        }

        [Fact]
        public void TappingDebrisFetchesTheFragment()
        {
            // Taps debris child "1", gives the fetch 2 seconds, then dumps the debris parent.
            string output = Player.Run("wait 11\ntap MapTerrain/DebrisParent/1\nwait 2\ntree MapTerrain/DebrisParent\nquit\n", sid: "t-map-debris");
            string tree = Player.After(output, "tree MapTerrain/DebrisParent");
            // The tapped debris is gone, while the untapped one stays.
            Assert.DoesNotContain("  1 [sprite 2001]", tree);
            Assert.Contains("  2 [sprite 2002]", tree);
            // The server log holds the full fetchFragment reply, with status and result.
            Assert.Contains("-> wool.shopHandler.fetchFragment 200 map_debris {\"code\":200,\"result\":{\"objectId\":2001,\"count\":1}}", Player.ServerLog);
        }

        [Fact]
        public void TappingTheShearTipShearsTheOwnPasture()
        {
            // Taps the Shear child under the pasture's shearTip.
            string output = Player.Run("wait 11\ntap " + Pastures + "剪毛小羊/shearTip/Shear\nwait 2\ntree Canvas\nquit\n", sid: "t-map-shear");
            Assert.Contains("获取Wool=7200", output);
            string tree = Player.After(output, "tree Canvas");
            // "8200" must be the next text after WhiteWoolframe, with only whitespace between them
            // in the dump.
            Assert.Matches("WhiteWoolframe\\s+Text \"8200\"", tree);
            // The data tip's two entries show 7200 and 720, a tenth of the first.
            Assert.Matches("UI_DataTip\\(Clone\\)\\s+1\\s+num \"7200\"\\s+2\\s+num \"720\"", tree);
            Assert.Contains("-> wool.pastureHandler.shear 200 map_shear", Player.ServerLog);
        }

        // 满仓小羊 already holds a level-1 pasture's most wool (150000): the shear brings nothing.
        [Fact]
        public void ShearingWithNothingToCollectSaysSo()
        {
            // Switches to the pasture view before tapping the full pasture's shear tip.
            string output = Player.Run("wait 11\nclick " + Main + "/Btn_ChangeView\nwait 4\ntap " + Pastures + "满仓小羊/shearTip/Shear\nwait 1\ntree Canvas\nquit\n", sid: "t-refuse-shear");
            string tree = Player.After(output, "tree Canvas");
            Assert.Contains("content \"没有羊毛可以收！\"", tree);
            // The wool total is unchanged, since nothing was collected.
            Assert.Matches("WhiteWoolframe\\s+Text \"150000\"", tree);
            // No data tip appears when the gain is nothing.
            Assert.DoesNotContain("UI_DataTip(Clone)", tree);
            // The server still answers 200; its result array starts with objectId 1 at 150000.
            Assert.Contains("-> wool.pastureHandler.shear 200 refuse_shear {\"code\":200,\"result\":[{\"objectId\":1,\"count\":150000}", Player.ServerLog);
        }

        [Fact]
        public void PasturePopupsShowInfoAndMarkAnotherPasture()
        {
            // The other pasture's path and the prefix of its popup's buttons.
            string other = Pastures + "靶子小羊", popup = "Canvas/UI_OtherPopup(Clone)/";
            // The script runs four phases: own popup; info on the other pasture; mark it; then
            // reopen its popup and close the mark. A tree dump follows each phase.
            string output = Player.Run("wait 11\ntap " + Pastures + "标记小羊\ntree Canvas/UI_MyPopup(Clone)\n"
                + "tap " + other + "\nclick " + popup + "Btn_info\nwait 1\ntree Canvas/UI_OtherPastureInfo(Clone)\n"
                + "tap " + other + "\nclick " + popup + "Btn_mark\nwait 1\ntree " + other + "\n"
                + "tap " + other + "\ntree Canvas/UI_OtherPopup(Clone)\nclick " + popup + "Btn_closeMark\nwait 1\ntree " + other + "\nquit\n", sid: "t-map-mark");
            // The player's own popup offers the building upgrade.
            Assert.Contains("Btn_upgradeBuilding", Player.After(output, "tree Canvas/UI_MyPopup(Clone)"));
            string info = Player.After(output, "tree Canvas/UI_OtherPastureInfo(Clone)");
            Assert.Contains("Text_Name \"靶子小羊\"", info);
            Assert.Contains("Text \"城墙 Lv.1\"", info);
            // The first dump of the other pasture, found by IndexOf, shows its mark child.
            Assert.Contains("\n  mark", output.Substring(output.IndexOf("> tree " + other)));
            // Reopening the popup of a marked pasture offers Btn_closeMark.
            Assert.Contains("Btn_closeMark", Player.After(output, "tree Canvas/UI_OtherPopup(Clone)"));
            // The last dump of the same pasture, found by LastIndexOf, no longer shows the mark.
            Assert.DoesNotContain("\n  mark", output.Substring(output.LastIndexOf("> tree " + other)));
            Assert.Contains("-> wool.pastureHandler.markPasture 200 map_mark", Player.ServerLog);
            Assert.Contains("-> wool.pastureHandler.removePastureMark 200 map_mark", Player.ServerLog);
        }

        [Fact]
        public void RescanStartsItsCooldownAndTheViewSwitchesToThePasture()
        {
            // Rescans, dumps the seek button, switches to the pasture view and dumps the UI and
            // map, then switches back and dumps the remove button.
            string output = Player.Run("wait 11\nclick " + Main + "/Btn_Seek\nwait 1\ntree " + Main + "/Btn_Seek\nclick " + Main + "/Btn_ChangeView\nwait 4\ntree " + Main
                + "\ntree MapTerrain\nclick " + Main + "/Btn_ChangeView\nwait 4\ntree " + Main + "/Btn_Remove\nquit\n", sid: "t-map-seek");
            // Carriage returns are stripped so the multi-line literal matches whatever line
            // endings the output uses.
            Assert.Contains("Btn_Seek [disabled]\n  Bg\n    Text \"倒计时:120分钟\"", output.Replace("\r", ""));
            Assert.Contains("-> wool.pastureHandler.rescanNearbyPasture 200 map_seek", Player.ServerLog);
            // The main-UI dump the asserts below expect is the one taken in the pasture view.
            string pastureView = Player.After(output, "tree " + Main);
            Assert.Contains("Btn_ChangeView [sprite home_position]", pastureView);
            Assert.DoesNotContain("Btn_Seek", pastureView);
            Assert.DoesNotContain("Btn_Remove", pastureView);
            // The pasture view shows no debris layer.
            Assert.DoesNotContain("DebrisParent", Player.After(output, "tree MapTerrain"));
            // Btn_Remove exists again once the view is switched back.
            Assert.DoesNotContain("no object", Player.After(output, "tree " + Main + "/Btn_Remove"));
        }

        [Fact]
        public void MovingThePastureBringsItToThePlayerThenNeedsWool()
        {
            // Opens the move panel and confirms the move.
            string move = "click " + Main + "/Btn_Remove\nclick Canvas/UI_MovePasturePanel(Clone)/Bg/Btn_confirm\nwait 1\n";
            // Moves once, dismisses the message, taps the pasture again, tries a second move, then
            // dumps the message shown.
            string output = Player.Run("wait 11\ntap " + Pastures + "搬家小羊\n" + move + "click Canvas/UI_Message(Clone)/Bg/Btn_sure\nwait 2\ntap " + Pastures + "搬家小羊\n"
                + move + "tree Canvas/UI_Message(Clone)\nquit\n", sid: "t-map-move");
            // Collects the screen point of each "tap at x y" line the player prints.
            var taps = Regex.Matches(output, @"tap at (\d+) (\d+)").Select(m => new Vector2(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value))).ToList();
            // One point for each tap on the pasture.
            Assert.Equal(2, taps.Count);
            // Before the move the pasture lies more than 250 px from the screen centre; after it,
            // within 120 px. The output is passed as the failure message.
            Assert.True((taps[0] - new Vector2(640, 360)).magnitude > 250 && (taps[1] - new Vector2(640, 360)).magnitude < 120, output);
            // The first move's reply, as logged, carries count 500.
            Assert.Contains("-> wool.pastureHandler.movePasture 200 map_move {\"code\":200,\"result\":{\"objectId\":1,\"count\":500}}", Player.ServerLog);
            // The second move is refused with this message text.
            Assert.Contains("content \"羊毛数量不够！\"", Player.After(output, "tree Canvas/UI_Message(Clone)"));
        }

        // Rules below the jobs.

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            /// <summary>
            /// Binding flags that find both public and private instance methods, as used for the UI
            /// handlers below.
            /// </summary>
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            /// <summary>
            /// Builds a pasture with the same fixed arguments as other tests here; only the name
            /// and id vary.
            /// </summary>
            static Pasture NewPasture(string name, int id)
            {
                return new Pasture(1, name, Vector2.zero, 500, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), id);
            }

            [Fact]
            public void MarkRepliesApplyToThePastureClickedBeforeAnotherClick()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var ui = new UI_PastureUICtrl(null);
                var first = GameObject.Find("MapTests.MarkFirst").AddComponent<PastureController>();
                var second = GameObject.Find("MapTests.MarkSecond").AddComponent<PastureController>();
                first.pasture = NewPasture("first", 9101);
                second.pasture = NewPasture("second", 9102);
                // Reads each controller's private "mark" object, whose active state the asserts
                // check.
                GameObject firstMark = ComponentKit.Get<GameObject>(first, "mark"), secondMark = ComponentKit.Get<GameObject>(second, "mark");
                // Gives the UI a popup object in its private field before any handler runs.
                ComponentKit.Set(ui, "curPasturePopup", new GameObject("MapTests.Popup"));
                GameInfo info = GameInfo.Instance();
                // The shared myPasture is swapped for a test pasture and restored in finally.
                Pasture mine = info.myPasture;
                info.myPasture = NewPasture("me", 9100);
                try
                {
                    // Both marks start hidden, so any shown mark comes from the reply.
                    firstMark.SetActive(false);
                    secondMark.SetActive(false);
                    // Clicks mark with the first pasture selected, then selects the second before
                    // the reply arrives.
                    ComponentKit.Set(ui, "pastureController", first);
                    typeof(UI_PastureUICtrl).GetMethod("OnMarkBtnClick", Any).Invoke(ui, null);
                    ComponentKit.Set(ui, "pastureController", second);
                    Queued.Answer("wool.pastureHandler.markPasture", "{\"code\":200}");
                    // The reply marks the first pasture, the one clicked, and leaves the second
                    // untouched.
                    Assert.Equal((true, false, true, false), (info.NearbyPastureMark.Contains(9101), info.NearbyPastureMark.Contains(9102), firstMark.activeSelf, secondMark.activeSelf));

                    // The second pasture starts marked, so a wrongly applied cancel would be
                    // visible.
                    info.NearbyPastureMark.Add(9102);
                    secondMark.SetActive(true);
                    ComponentKit.Set(ui, "pastureController", first);
                    // Cancels on the first pasture, then selects the second before the reply.
                    typeof(UI_PastureUICtrl).GetMethod("OnCancelMarkBtnClick", Any).Invoke(ui, null);
                    ComponentKit.Set(ui, "pastureController", second);
                    Queued.Answer("wool.pastureHandler.removePastureMark", "{\"code\":200}");
                    ComponentKit.Run(0.5f);
                    // Only the first pasture's mark is removed; the second's id and mark remain.
                    Assert.Equal((false, true, false, true), (info.NearbyPastureMark.Contains(9101), info.NearbyPastureMark.Contains(9102), firstMark.activeSelf, secondMark.activeSelf));
                }
                finally
                {
                    info.myPasture = mine;
                    // Removes both test ids from the shared mark set, so later tests do not see
                    // them.
                    info.NearbyPastureMark.Remove(9101);
                    info.NearbyPastureMark.Remove(9102);
                    ComponentKit.Drop(first.gameObject, second.gameObject);
                }
            }

            [Fact]
            public void AGainWithNoWoolToFlyStillUnlocksTheMap()
            {
                // Creates the manager without running its constructor; only its input system is
                // set here.
                var manager = (MapSceneManager)RuntimeHelpers.GetUninitializedObject(typeof(MapSceneManager));
                ComponentKit.Set(manager, "inputSystem", new InputSystem(manager));
                var ui = new UI_PastureUICtrl(manager);
                MethodInfo woolAnim = typeof(UI_PastureUICtrl).GetMethod("WoolAnim", Any);
                // Locks the map once before either animation runs.
                manager.LockMap();
                foreach (TypeInfo type in new[] { TypeInfo.Wool, TypeInfo.Exp })
                {
                    // Runs the animation for a gain of 0, with a zero position and a null final
                    // argument.
                    var anim = (System.Collections.IEnumerator)woolAnim.Invoke(ui, new object[] { type, 0, Vector3.zero, null });
                    // Drains the coroutine synchronously by calling MoveNext until it ends; the
                    // yielded values are ignored.
                    while (anim.MoveNext())
                    {
                    }
                }
                // After both zero-gain animations, the manager's private lockCount is 0.
                Assert.Equal(0, ComponentKit.Get<int>(manager, "lockCount"));
            }

            [Fact]
            public void AnotherPastureInfoOpenedWhileClosingStaysOpen()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                var panel = new UI_OtherPastureInfo();
                panel.Initial();
                Pasture pasture = NewPasture("靶子", 9103);
                // Opens the panel and lets its opening run for half a second.
                panel.ShowOtherPastureInfo(pasture);
                ComponentKit.Run(0.5f);
                // Presses close, then runs only 0.25 s, so the close is still in progress.
                panel.Root.Find("Bg/Btn_close").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                ComponentKit.Run(0.25f);
                // Reopens the panel while it is still closing.
                panel.ShowOtherPastureInfo(pasture);
                ComponentKit.Run(0.5f);
                // Half a second later the panel is active and Bg sits at x = 0.
                Assert.Equal((true, 0f), (panel.Root.gameObject.activeSelf, ((RectTransform)panel.Root.Find("Bg")).anchoredPosition.x));
                panel.Release();
            }

            // The plain buttons slide in for the pasture view, the "2" set for the position view.
            [Fact]
            public void ShakesGoToTheButtonsShownInThePositionView()
            {
                var main = new UIBase();
                Transform root = GameObject.Find("MapTests.Main").transform;
                // A bare UIBase stands in as the mail panel's parent, rooted at a prepared object.
                ComponentKit.Set(main, "_root", root);
                var view = new UI_ChangeViewCtrl(null);
                // Wires both backpack buttons into the view controller's private fields.
                ComponentKit.Set(view, "btn_Backpack", root.Find("Btn_Backpack").GetComponent<UnityEngine.UI.Button>());
                ComponentKit.Set(view, "btn_Backpack2", root.Find("Btn_Backpack2").GetComponent<UnityEngine.UI.Button>());
                var mail = new UI_MailPanel(null);
                ComponentKit.SetParent(mail, main);
                ComponentKit.Set(mail, "_root", new GameObject("MapTests.Mail").transform);
                // The mail panel itself stays hidden; only its buttons under the main root are
                // checked.
                mail.Root.gameObject.SetActive(false);
                GameInfo info = GameInfo.Instance();
                // The page state is forced to the position view and restored in finally.
                PageState page = info.curPageState;
                info.curPageState = PageState.MY_POSITION;
                try
                {
                    view.ShockAnim();
                    mail.PlayRotateAnim();
                    // Runs one 0.1 s frame, so the started tweens move their targets.
                    PlayerLoop.RunFrame(0.1f);
                    // A button counts as moved if its local position or rotation is no longer
                    // zero, so all four are taken to start at zero.
                    string[] moved = new[] { "Btn_Backpack", "Btn_Backpack2", "Btn_Mail", "Btn_Mail2" }
                        .Where(n => root.Find(n).localPosition != Vector3.zero || root.Find(n).localEulerAngles != Vector3.zero).ToArray();
                    // Only the "2" buttons moved; the plain ones were left still.
                    Assert.Equal(new[] { "Btn_Backpack2", "Btn_Mail2" }, moved);
                }
                finally
                {
                    info.curPageState = page;
                    // Kills the mail panel's sequence so its tween does not keep running into
                    // later tests.
                    DG.Tweening.TweenExtensions.Kill(ComponentKit.Get<DG.Tweening.Sequence>(mail, "seq"));
                    ComponentKit.Drop(root.gameObject, mail.Root.gameObject);
                }
            }

            [Fact]
            public void ZonesAndTilesComeFromWebMercator()
            {
                // ZoneMatch takes longitude first, then latitude.
                Assert.Equal("438758192", Constant.ZoneMatch(121.4737f, 31.2304f));
                // The zone coordinates equal the zoom-16 tile coordinates below, halved and
                // rounded down: 54881 / 2 → 27440, 26778 / 2 → 13389.
                Assert.Equal(new[] { 27440, 13389 }, Constant.ZoneXY("438758192"));
                // Vector2d here is latitude first, then longitude.
                Vector2d gps = new Vector2d(31.2304, 121.4737);
                UnwrappedTileId tile = TileCover.CoordinateToTileId(gps, 16);
                Assert.Equal((54881, 26778), (tile.X, tile.Y));
                Vector2d centre = Conversions.LatLonToMeters(gps);
                Vector3 world = new Vector3(300, 0, -200);
                // GetGeoPosition at scale 0.25 maps world x to east and z to north. Dividing by
                // the scale gives 300 / 0.25 = 1200 m east and −200 / 0.25 = −800 m.
                Vector2d back = Conversions.LatLonToMeters(world.GetGeoPosition(centre, 0.25f)) - centre;
                Assert.Equal(1200, back.x, 3);
                Assert.Equal(-800, back.y, 3);
            }

            [Fact]
            public void VisiblePastureCountGrowsWithPastureLevel()
            {
                // Levels 1 to 5 give 4, 4, 6, 10 and 18 visible pastures.
                Assert.Equal(new[] { 4, 4, 6, 10, 18 }, Enumerable.Range(1, 5).Select(Constant.PastureVisiblePastureCount).ToArray());
            }

            [Fact]
            public void PasturesCloserThan290MetresHideAndNear300ArePushedOut()
            {
                var map = new MyMapSystem(null);
                map.SetZoom(16);
                // Sets the private world scale directly; no setter is used here.
                typeof(MyMapSystem).GetField("_worldRelativeScale", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(map, 0.16f);
                var manager = new MapPastureManager(map, null);
                GameInfo.Instance().nickName = "me";
                Vector2d origin = Conversions.LatLonToMeters(new Vector2d(31.2304, 121.4737));
                // Places a pasture the given number of Mercator metres east of the origin; its id
                // is the hash of its name.
                Pasture At(string name, double eastMetres) =>
                    new Pasture(1, name, Conversions.MetersToLatLon(origin + new Vector2d(eastMetres, 0)).toVector2yx(), 500, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), name.GetHashCode());
                // Four pastures at 0, 200 m east, 295 m west and 1000 m east of the origin.
                Pasture mine = At("me", 0), near = At("near", 200), edge = At("edge", -295), far = At("far", 1000);
                // The first pasture, another player's, goes into an empty list.
                foreach (Pasture p in new[] { far, mine, near, edge })
                {
                    manager.TryAddEnemyPasture(p, null);
                }
                var visibles = (Dictionary<int, HashSet<Pasture>>)typeof(MapPastureManager).GetField("visiblePastures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                // The one 200 m away is not shown. The one at 295 m is kept, while the far one and
                // the player's own are shown as usual.
                Assert.Equal(new[] { "edge", "far", "me" }, visibles[16].Select(p => p.NickName).OrderBy(n => n));
                // The edge pasture was moved out from 295 m to about 300 m.
                Assert.InRange((Conversions.LatLonToMeters(edge.Gps.toVector2dyx()) - origin).x, -302, -298);
                // A range load that answers with the owner's own pasture keeps it first, so it still wins.
                bool loaded = false;
                // The bounds are dummy strings; the request waits in the queue until answered
                // below, and the callback records its end.
                manager.LoadPasturesInRange("0", "0", "0", "0", 30, 30, () => loaded = true);
                // Replies with the player's own pasture at its exact position; "R" with the
                // invariant culture writes floats that parse back to the same value.
                Queued.Answer("wool.pastureHandler.getNearbyPasture", "{\"code\":200,\"result\":[{\"nickName\":\"me\",\"level\":1,\"id\":" + mine.Id
                    + ",\"longitude\":" + mine.Gps.x.ToString("R", CultureInfo.InvariantCulture) + ",\"latitude\":" + mine.Gps.y.ToString("R", CultureInfo.InvariantCulture) + ",\"durability\":500,\"buildings\":null,\"wallDurability\":100}]}");
                Assert.True(loaded);
                // After the reload the set is unchanged: the nearby pasture is still hidden.
                Assert.Equal(new[] { "edge", "far", "me" }, visibles[16].Select(p => p.NickName).OrderBy(n => n));
            }

            // A pasture in the lower right of its tile keeps its view while the next tile shows.
            [Fact]
            public void APastureViewStaysWhenTheNextTileShows()
            {
                var map = new MyMapSystem(null);
                map.SetZoom(16);
                map.SetCenterMercator(Conversions.LatLonToMeters(new Vector2d(31.2304, 121.4737)));
                ComponentKit.Set(map, "_worldRelativeScale", 1f);
                var manager = new MapPastureManager(map, null);
                GameInfo.Instance().nickName = "me";
                // Fractional tile coordinates .75, .75 put the pasture in the lower right quarter
                // of tile 54881/26778 at zoom 16.
                double x = 54881.75, y = 26778.75, n = Math.Pow(2, 16);
                // The inverse Web Mercator tile formula: lon = x / n · 360 − 180 and lat =
                // atan(sinh(π(1 − 2y / n))) in degrees.
                var gps = new Vector2((float)(x / n * 360 - 180), (float)(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / n))) * 180 / Math.PI));
                manager.TryAddEnemyPasture(new Pasture(1, "lowerRight", gps, 500, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 7), null);
                // Showing the pasture's own tile creates its single view.
                manager.RequestDisplayPasture(new UnwrappedTileId(16, 54881, 26778));
                PastureController view = manager.GetAllPastureController().Single();
                // Showing the diagonal neighbour tile must leave that view active.
                manager.RequestDisplayPasture(new UnwrappedTileId(16, 54882, 26779));
                Assert.True(view.gameObject.activeSelf);
                ComponentKit.Drop(view.gameObject);
            }

            // The phone writes its fix with a dot, whatever the locale (here one with a decimal comma).
            [Fact]
            public void AFixParsesTheSameInACommaLocale()
            {
                GPSSystem gps = GPSSystem.Instance();
                // Saves the current fix so the shared GPSSystem can be put back in finally.
                float lon = ComponentKit.Get<float>(gps, "longitude"), lat = ComponentKit.Get<float>(gps, "latitude");
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    // de-DE writes decimals with a comma, so a culture-bound parse of "121.4737"
                    // would go wrong.
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    // The fix string is longitude, then latitude, separated by a comma.
                    typeof(GPSSystem).GetMethod("UpdateLocation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gps, new object[] { "121.4737,31.2304" });
                    Assert.Equal(new Vector2(121.4737f, 31.2304f), gps.Location);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                    ComponentKit.Set(gps, "longitude", lon);
                    ComponentKit.Set(gps, "latitude", lat);
                }
            }

            // A boundary with an inverted range is refused; the camera still moves.
            [Fact]
            public void AnInvertedBoundaryLeavesTheCameraMoving()
            {
                var go = new GameObject("MapTests.Camera");
                Camera camera = go.AddComponent<Camera>();
                var controller = new MapCameraController();
                controller.Initial(new MyMapSystem(null), camera);
                // Sets a boundary with an inverted range, which is refused.
                controller.SetBoundary(100, -100, -100, 100, 0, 1000);
                // The camera starts at the origin, so moving it by 5 must leave it at x = 5.
                controller.MoveMapCamera(new Vector3(5, 0, 0));
                Assert.Equal(5f, camera.transform.position.x);
                ComponentKit.Drop(go);
            }

            // Debris lies halfway from the map centre to each pasture around the player; a second
            // request (the first debris fetched, the pastures changed) places it by the pastures now there.
            [Fact]
            public void DebrisFollowsThePasturesOfEachRequest()
            {
                var map = new MyMapSystem(null);
                map.SetZoom(16);
                Vector2d origin = Conversions.LatLonToMeters(new Vector2d(31.2304, 121.4737));
                // Centres the map on the origin at scale 1, so world positions equal metres from
                // the centre.
                map.SetCenterMercator(origin);
                ComponentKit.Set(map, "_worldRelativeScale", 1f);
                var manager = new MapPastureManager(map, null);
                manager.Initial();
                GPSSystem gps = GPSSystem.Instance();
                float lon = ComponentKit.Get<float>(gps, "longitude"), lat = ComponentKit.Get<float>(gps, "latitude");
                GameInfo info = GameInfo.Instance();
                // Copies the player's debris so it can be restored in finally.
                var debris = new Dictionary<int, PropertyID>(info.myDebris);
                Transform parent = GameObject.Find("PastureParent").transform, debrisParent = GameObject.Find("DebrisParent").transform;
                try
                {
                    ComponentKit.Set(gps, "longitude", 121.4737f);
                    ComponentKit.Set(gps, "latitude", 31.2304f);
                    info.myDebris.Clear();
                    // Exactly one debris item, so GetChild(0) below is it.
                    info.myDebris.Add(1, PropertyID.Debris_Personal);
                    PastureController Place(string name, Vector3 pos) =>
                        PastureController.Create(pos, new Pasture(1, name, Vector2.zero, 500, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 1), parent);
                    PastureController south = Place("south", new Vector3(0, 0, -300));
                    manager.RequestDisplayDebris();
                    // Debris lies halfway to the one pasture: (0, 0, −300) / 2.
                    Assert.Equal(new Vector3(0, 0, -150), debrisParent.GetChild(0).position);
                    // Removes the first debris and the south pasture before the second request.
                    ComponentKit.Drop(debrisParent.GetChild(0).gameObject, south.gameObject);
                    Place("east", new Vector3(300, 0, 0));
                    manager.RequestDisplayDebris();
                    // Placed by the east pasture now present: (300, 0, 0) / 2.
                    Assert.Equal(new Vector3(150, 0, 0), debrisParent.GetChild(0).position);
                }
                finally
                {
                    ComponentKit.Set(gps, "longitude", lon);
                    ComponentKit.Set(gps, "latitude", lat);
                    info.myDebris.Clear();
                    foreach (var d in debris) info.myDebris.Add(d.Key, d.Value);
                    // Releases the manager and drops the debris parent, clearing what these
                    // requests created.
                    manager.Release();
                    ComponentKit.Drop(debrisParent.gameObject);
                }
            }

            [Fact]
            public void DamageStatesFollowDurability()
            {
                var pasture = new Pasture(2, "p", Vector2.zero, 1000, new BigGun(1), new CityWall(2), new Fence(1), new WareHouse(1), new Meadow(1), 1);
                var states = new List<DamageState>();
                // Durability values on both sides of each boundary.
                foreach (int d in new[] { 1000, 700, 699, 1, 0 })
                {
                    pasture.Durability = d;
                    states.Add(pasture.Damage);
                }
                // 1000 and 700 are intact, 699 and 1 partly damaged, and 0 completely damaged.
                Assert.Equal(new[] { DamageState.intact, DamageState.intact, DamageState.partsDamaged, DamageState.partsDamaged, DamageState.CompletelyDamaged }, states);
                var wall = new CityWall(2);
                var walls = new List<WallState>();
                // Values around the level-2 wall's two boundaries.
                foreach (int d in new[] { 250, 213, 212, 76, 74, 0 })
                {
                    wall.Durability = d;
                    walls.Add(wall.Damage);
                }
                // 213 is intact and 212 partly damaged; 76 is still partly damaged, while 74 and 0
                // are completely damaged.
                Assert.Equal(new[] { WallState.intact, WallState.intact, WallState.partsDamaged, WallState.partsDamaged, WallState.CompletelyDamaged, WallState.CompletelyDamaged }, walls);
            }

            [Fact]
            public void AFetchedFragmentNotInStockGetsItsOwnEntry()
            {
                AudioManager.SetAudioSystem(new AudioSystem());
                // Creates a fresh GameInfo through its non-public constructor, apart from the
                // shared instance.
                var info = (GameInfo)System.Activator.CreateInstance(typeof(GameInfo), true);
                Property template = Property.GetConstProperty(PropertyID.Debris_Personal);
                // Saves the catalogue template's count, to prove the fetch does not change it.
                int templateNum = template.num;
                // Maps debris ids 7 and 8 to the property each one yields.
                info.myDebris[7] = PropertyID.Debris_Personal;
                info.myDebris[8] = PropertyID.Cloaking;
                // Fetches debris 7; the request waits until answered with a count of 5.
                info.FetchDebris("7", new GameObject("7").AddComponent<BoxCollider>().gameObject);
                Queued.Answer("wool.shopHandler.fetchFragment", "{\"code\":200,\"result\":{\"objectId\":2001,\"count\":5}}");
                // an id the catalogue has no template for
                info.FetchDebris("8", new GameObject("8").AddComponent<BoxCollider>().gameObject);
                // The second fetch answers with an object id the catalogue has no template for.
                Queued.Answer("wool.shopHandler.fetchFragment", "{\"code\":200,\"result\":{\"objectId\":304,\"count\":2}}");
                // Stock holds its own entry, not the catalogue template.
                Assert.NotSame(template, info.myProperty[PropertyID.Debris_Personal]);
                // Stock holds 5 of the first property and 2 of the second, and the template keeps
                // its original count.
                Assert.Equal((5, templateNum, 2), (info.myProperty[PropertyID.Debris_Personal].num, template.num, info.myProperty[PropertyID.Cloaking].num));
            }
        }
    }
}
