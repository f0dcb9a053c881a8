/*
 * Runs the game player on seeded accounts and checks its printed UI trees and the server replies
 * logged for each request, covering building and wall upgrades and repairs and the pasture's own
 * upgrade, repair and info. Every end-to-end test goes through Run, which brings the own pasture
 * into view, opens its building panel and expands the P/ shorthand in the steps. Rules instead
 * calls the game's cost tables and panel code in-process, and puts back any GameInfo state it
 * swaps in a finally block.
 */
using System.Linq;
using Xunit;

namespace Shearing.Tests
{
    // Buildings and pasture: upgrade a building, repair the wall, upgrade and repair the
    // pasture, the own pasture's info; each from the own pasture's popup on the map (pasture view,
    // where the camera centres on it), with seeded players t-bld-*.
    public class BuildingTests
    {
        /// <summary>
        /// Path of the building panel's background; P/ in a test's steps is expanded to it, so the
        /// steps stay short.
        /// </summary>
        const string Panel = "Canvas/UI_BuildingPanel(Clone)/Bg/";

        // Signs in as sid, taps the own pasture, opens the building panel, then runs steps; view:
        // the commands that first bring the own pasture to the screen's centre (the pasture view).
        static string Run(string sid, string pasture, string steps, string view = "wait 11\nclick Canvas/UI_Main(Clone)/Btn_ChangeView\nwait 3\n")
        {
            // Only steps gets the P/ expansion, so view and the popup click use full paths; the
            // appended quit ends the run.
            return Player.Run(view +
                "tap MapTerrain/PastureParent/" + pasture + "\nwait 0.5\nclick Canvas/UI_MyPopup(Clone)/Btn_upgradeBuilding\nwait 1.5\n" +
                steps.Replace("P/", Panel) + "quit\n", sid: sid);
        }

        [Fact]
        public void UpgradesTwoBuildingsUntilWoolIsShortAndRefusesTheTopLevel()
        {
            // One upgrade attempt for the building whose button index fills {0}: open the level-up
            // list, pick the button, print the upgrade panel and press Up.
            string up = "click P/Toggle_LvUp\nwait 0.3\nclick P/Content/Btn_{0}\nwait 0.6\ntree P/BuildingUpPanel\nclick P/BuildingUpPanel/Bg/Btn_Up\nwait 1\n";
            // Buildings 1 and 5 are upgraded and 3 is tried last; button 4 is already at the top
            // level, so it yields a message instead of a panel.
            string output = Run("t-bld-up", "BldUp", string.Format(up, 1) + string.Format(up, 5) + string.Format(up, 3) +
                "tree P/Building\nclick P/Toggle_LvUp\nwait 0.3\nclick P/Content/Btn_4\ntree Canvas/UI_Message(Clone)\n");
            Assert.Matches("Btn_Up \\[sprite home_up_enable\\]\\s+price \"50000\"[^>]+大炮", output);
            Assert.Matches("Btn_Up \\[sprite home_up_enable\\]\\s+price \"150000\"[^>]+草场", output);
            // With 200000 wool, the 50000 and 150000 upgrades leave 0, so the third upgrade at
            // 50000 shows the disabled sprite and its click is refused.
            Assert.Matches("Btn_Up \\[sprite home_up_disable\\] \\[disabled\\]\\s+price \"50000\"[^>]+稻草人", output);
            Assert.Contains("not clickable " + Panel + "BuildingUpPanel/Bg/Btn_Up", output);
            // Sprites 1_2 and 5_3 carry the new levels 2 and 3; the paid prices 50000 and 150000
            // equal building 1's costs at levels 1 and 2 in Rules.
            Assert.Matches("1 \\[sprite 1_2\\][^>]+5 \\[sprite 5_3\\]", output);
            Assert.Contains("content \"已经是最大等级了！\"", output);
            // Only the two enabled upgrades reach the server: wool goes 150000 then 0, exp 100
            // then 200, and the final building map keeps 4 at level 5.
            string[] replies = Player.Replies("bld_up", "wool.pastureHandler.upgradeBuilding");
            Assert.Equal(2, replies.Length);
            Assert.Contains("\"count\":150000},{\"objectId\":2,\"count\":0},{\"exp\":100},{\"buildings\":{\"1\":2,", replies[0]);
            Assert.Contains("\"count\":0},{\"objectId\":2,\"count\":0},{\"exp\":200},{\"buildings\":{\"1\":2,\"2\":2,\"3\":1,\"4\":5,\"5\":3}", replies[1]);
        }

        [Fact]
        public void RepairsTheDamagedWall()
        {
            // The wall is button 2; it shows a repair label while damaged and its level once
            // repaired.
            string output = Run("t-bld-wall", "BldWall", "click P/Toggle_LvUp\nwait 0.3\ntree P/Content\nclick P/Content/Btn_2\nwait 0.5\ntree P/RepairPanel\n" +
                "click P/RepairPanel/Bg/Btn_repair\nwait 1.5\ntree P/Building\nclick P/Toggle_LvUp\nwait 0.3\ntree P/Content\n");
            Assert.Contains("Btn_2 \"修复\" [sprite 2_2_3]", output);
            Assert.Matches("price \"990\"\\s+Image_before \\[sprite 2_2_3\\]\\s+Text \"完全损坏\"", output);
            Assert.Contains("2_1 [sprite 2_2_1_1]", output);
            Assert.Contains("Btn_2 \"Lv.2\" [sprite 2_2_1]", output);
            // The 990 repair leaves 10 wool, so the player began with 1000.
            Assert.Contains("{\"code\":200,\"result\":{\"objectId\":1,\"count\":10}}", Assert.Single(Player.Replies("bld_wall", "wool.pastureHandler.repairWall")));
        }

        // In the position view, with the phone on the pasture: the view button's icon follows the level.
        [Fact]
        public void UpgradesThePastureAndThenLacksWoolForTheNextLevel()
        {
            // The view argument replaces the default: it sets a GPS fix and never clicks
            // Btn_ChangeView.
            string output = Run("t-bld-pup", "BldPastureUp", "click P/Btn_PastureUp\nwait 0.5\ntree Canvas/UI_UpgradePanel(Clone)\n" +
                "click Canvas/UI_UpgradePanel(Clone)/Bg/Btn_Up\nwait 1.5\ntree P/Building/Pasture\nclick P/Btn_PastureUp\nwait 0.5\ntree Canvas/UI_UpgradePanel(Clone)\n" +
                "tree Canvas/UI_Main(Clone)/Btn_ChangeView\n", "wait 0.5\ngps 121.4740,31.2430\nwait 11\n");
            Assert.Contains("Btn_ChangeView [sprite home_pasture3]", output);
            // Level 2 costs 250000; the 50000 left in the reply means 300000 before, below the
            // 500000 that level 3 asks, hence the disabled button.
            Assert.Matches("Image \\[sprite 0_2\\]\\s+Text \"Lv.2\"\\s+Btn_Up \\[sprite pasture_up_enable\\]\\s+price \"250000\"", output);
            Assert.Contains("Text_des \"300000 + <color=#BBFEAE>300000</color>\"", output);
            Assert.Contains("main [sprite 0_3_1_0]", output);
            Assert.Matches("Image \\[sprite 0_3\\]\\s+Text \"Lv.3\"\\s+Btn_Up \\[sprite pasture_up_disable\\] \\[disabled\\]\\s+price \"500000\"", output);
            Assert.Contains("\"count\":50000},{\"objectId\":2,\"count\":0},{\"exp\":500},{\"level\":3}]", Assert.Single(Player.Replies("bld_pup", "wool.pastureHandler.upgradePasture")));
        }

        [Fact]
        public void RepairsTheDamagedPastureAndThenOffersItsUpgrade()
        {
            // Btn_PastureUp opens the repair panel while the pasture is damaged and the upgrade
            // panel once it is repaired.
            string output = Run("t-bld-prep", "BldPastureRepair", "click P/Btn_PastureUp\nwait 0.5\ntree Canvas/UI_RepairPanel(Clone)\n" +
                "click Canvas/UI_RepairPanel(Clone)/Bg/RepairButton\nwait 1.5\ntree P/Building/Pasture\nclick P/Btn_PastureUp\nwait 0.5\ntree Canvas/UI_UpgradePanel(Clone)\n");
            Assert.Matches("LvBefore \\[sprite 1_2_2_1\\]\\s+Text \"30%\"\\s+LvAfter \\[sprite 1_2_1_1\\]\\s+Text \"100%\"\\s+RepairButton\\s+Wool \"3465\"", output);
            Assert.Contains("main [sprite 0_2_1_0]", output);
            Assert.Contains("UI_UpgradePanel(Clone)", output);
            // Repair from 30% to 100% costs 3465 and leaves 1535 wool, so the player began with
            // 5000.
            Assert.Contains("{\"code\":200,\"result\":{\"objectId\":1,\"count\":1535}}", Assert.Single(Player.Replies("bld_prep", "wool.pastureHandler.repairPasture")));
        }

        [Fact]
        public void ShowsTheDamagedPastureInfoAndRefusesBothRepairsWhenWoolIsShort()
        {
            // Opens the info panel, then tries the wall repair, then the pasture repair; both
            // repair clicks should show the wool-short message and send nothing.
            string output = Run("t-bld-poor", "BldPoor", "click P/Btn_Info\nwait 0.5\ntree Canvas/UI_MyPastureInfo(Clone)\nclick Canvas/UI_MyPastureInfo(Clone)/Bg/Btn_close\n" +
                "click P/Toggle_LvUp\nwait 0.3\nclick P/Content/Btn_2\nwait 0.5\ntree P/RepairPanel/Bg/Btn_repair\nclick P/RepairPanel/Bg/Btn_repair\ntree Canvas/UI_Message(Clone)\n" +
                "click P/RepairPanel/Bg/Btn_Close\nwait 2\nclick P/Btn_PastureUp\nwait 0.5\ntree Canvas/UI_Message(Clone)\nclick Canvas/UI_RepairPanel(Clone)/Bg/RepairButton\ntree Canvas/UI_Message(Clone)\n");
            Assert.Matches("Build_2 \\[sprite 2_1_3\\]\\s+num \"0\"", output);
            Assert.Matches("pasture_Name \"BldPoor\"\\s+pastureDur \\[sprite Shield_2\\]\\s+num \"200\"\\s+profitUp \\[sprite rate of return_2\\]\\s+num \"60%\"\\s+profitWool\\s+num \"60羊毛/时\"", output);
            Assert.Matches("Btn_repair\\s+price \"495\"", output);
            // Exactly one of the three message checks may find nothing: the one after the 2 s wait
            // and the opening of the pasture's repair panel, so each part holds one refusal.
            string[] parts = output.Split("no object Canvas/UI_Message(Clone)");
            Assert.Equal(2, parts.Length);
            Assert.Contains("content \"羊毛数量不足\"", parts[0]);
            Assert.Contains("content \"羊毛数量不足\"", parts[1]);
            // Neither refused repair reaches the server.
            Assert.Empty(Player.Replies("bld_poor", "wool.pastureHandler.repairWall").Concat(Player.Replies("bld_poor", "wool.pastureHandler.repairPasture")));
        }

        // The rules below run in-process on the engine stand-in and the game's statics.
        [Collection("Engine")]
        public class Rules
        {
            [Fact]
            public void UpgradeCostsRiseWithLevelAndTheTopLevelCostsNothing()
            {
                // Building 1's cost per level; level 5 is the top and costs 0.
                Assert.Equal(new[] { 50000, 150000, 350000, 800000, 0 },
                    new[] { 1, 2, 3, 4, 5 }.Select(lv => Constant.UpBuildingCost("1", lv)));
                // At level 3, building 5 costs the same as building 1.
                Assert.Equal(Constant.UpBuildingCost("1", 3), Constant.UpBuildingCost("5", 3));
                Assert.Equal(new[] { 100000f, 250000f, 500000f, 1250000f, 0f },
                    new[] { 1, 2, 3, 4, 5 }.Select(Constant.UpPastureCost));
            }

            // The player taps the level-up toggle off and on again while the list is closing.
            [Fact]
            public void BuildingListReopenedWhileClosingStaysOpen()
            {
                GameInfo info = GameInfo.Instance();
                Pasture mine = info.myPasture;
                // GameInfo.Instance is shared state, so the own pasture is swapped in here and put
                // back in finally.
                info.myPasture = new Pasture(2, "p", UnityEngine.Vector2.zero, 0, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 9);
                AudioManager.SetAudioSystem(new AudioSystem());
                try
                {
                    var panel = new UI_BuildingPanel();
                    panel.Initial();
                    UnityEngine.Transform list = panel.Root.Find("Bg/Content");
                    // Show, run partway, hide, run a little, show again, then run long enough for
                    // any pending close to end.
                    panel.ShowBuildingUpBtn(true);
                    ComponentKit.Run(0.25f);
                    panel.ShowBuildingUpBtn(false);
                    ComponentKit.Run(0.1f, 0.05f);
                    panel.ShowBuildingUpBtn(true);
                    ComponentKit.Run(0.5f);
                    // The list must be active at full x scale; a close that still finished after
                    // the reopen would fail here.
                    Assert.Equal((true, 1f), (list.gameObject.activeSelf, list.localScale.x));
                }
                finally
                {
                    info.myPasture = mine;
                }
            }

            [Fact]
            public void FullDurabilityOfWallAndPastureByLevel()
            {
                // A level 0 wall has durability 0, while a level 0 pasture has the 500 of level 1.
                Assert.Equal(new[] { 0, 100, 250, 500, 1000, 2500 },
                    new[] { 0, 1, 2, 3, 4, 5 }.Select(Constant.GetCityWallDurability));
                Assert.Equal(new[] { 500, 500, 1000, 2500, 5000, 10000 },
                    new[] { 0, 1, 2, 3, 4, 5 }.Select(Constant.GetPastureDurability));
            }
        }
    }
}
