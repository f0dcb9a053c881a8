/*
 * Checks shop, backpack, buff and factory behaviour in two ways. Player.Run plays a script of
 * wait, click, tree and type commands under a given sid and returns what it printed. Player.After
 * cuts out what followed a command, and Player.Replies and Player.ServerLog show what the server
 * answered and received for a seeded account. The Engine-collection classes instead build panels
 * in this process, answer their requests with Queued.Answer and restore the player's items and
 * pasture afterwards. Classes outside that collection may run together, so each uses its own sid
 * and account.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tasks = System.Threading.Tasks;

namespace Shearing.Tests
{
    // Shop, backpack, buff list and factory, signed in as the seeded econ_* players.
    // The start-run tests sit in nested classes so that xunit runs them side by side.
    public class EconomyTests
    {
        /// <summary>
        /// Scene paths of the cloned panels that the scripts click and dump.
        /// </summary>
        const string Main = "Canvas/UI_Main(Clone)/";
        const string ShopBg = "Canvas/UI_ShopPanel(Clone)/Bg/";
        const string Bag = "Canvas/UI_BackpackPanel(Clone)/Bg/";
        const string Rows = Bag + "Scroll View/Viewport/Content/";
        const string Works = "Canvas/UI_FactoryPanel(Clone)/Bg/";
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// One command per line, with quit appended so the scripted run ends: Lines("wait 10")
        /// gives "wait 10\nquit\n".
        /// </summary>
        static string Lines(params string[] commands)
        {
            return string.Join("\n", commands) + "\nquit\n";
        }

        /// <summary>
        /// Finds a non-public instance method on the runtime type by name. An iterator method hands
        /// back its IEnumerator before any of its body runs, and two overloads with one name make
        /// GetMethod throw AmbiguousMatchException.
        /// </summary>
        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, Hidden).Invoke(target, args);
        }

        /// <summary>
        /// 1500 worms are cut to the 999 cap, while wool and gold wool keep 5000 and 1200. The copy
        /// takes the template's fields but is a separate object, and the template keeps num 0. An
        /// id without a template gets no name and keeps its count as given.
        /// </summary>
        [Fact]
        public void PropertyCopiesItsTemplateAndCapsStockAt999ExceptWool()
        {
            Property worm = new Property(PropertyID.Worm, 1500);
            Assert.Equal(999, worm.num);
            Assert.Equal(("虫子", PropType.Personal, 30, 3, 0), (worm.propertyName, worm.propType, worm.makeTime, worm.needDebris, worm.needWool));
            Assert.NotSame(Property.GetConstProperty(PropertyID.Worm), worm);
            Assert.Equal(0, Property.GetConstProperty(PropertyID.Worm).num);
            Assert.Equal(998, new Property(PropertyID.Shield, 998).num);
            Assert.Equal(5000, new Property(PropertyID.Wool, 5000).num);
            Assert.Equal(1200, new Property(PropertyID.GoldWool, 1200).num);
            Assert.Equal(999, Property.maxNum);
            Assert.Null(Property.GetConstProperty(PropertyID.None));
            Property unknown = new Property(PropertyID.None, 1500);
            Assert.Equal((1500, (string)null), (unknown.num, unknown.propertyName));
        }

        public class Shop
        {
            /// <summary>
            /// The first worm purchase is at half price (60, then 120 at full) and buys 999, so the
            /// second attempt meets the cap. The chest at half price, 750, leaves 190 wool, too
            /// little for the full 1500. Four buy presses yield only two buyFromMarket replies.
            /// </summary>
            [Fact]
            public void ShopBuysAtHalfPriceThenFullAndStopsAtTheCapOrWithTooLittleWool()
            {
                string card = ShopBg + "Panel_prop/Scroll View/Viewport/Content/UI_ShopProp(Clone)";
                string chest = ShopBg + "Panel_treasure/Scroll View/Viewport/Content/UI_ShopProp(Clone)";
                string buy = ShopBg + "BuyPopup/Bg/Btn_buy";
                string output = Player.Run(Lines("wait 10", "click " + Main + "Btn_Shop", "wait 3", "tree " + ShopBg + "Panel_prop/PageIndex", "tree " + card,
                    "click " + card, "wait 0.5", "tree " + ShopBg + "BuyPopup", "click " + buy, "wait 1.5", "tree " + card,
                    "click " + card, "wait 0.5", "click " + buy, "wait 0.5", "tree Canvas/UI_Message(Clone)",
                    "click " + ShopBg + "ToggleGroup/Toggle_prop", "click " + ShopBg + "ToggleGroup/Toggle_treasure", "wait 1", "tree " + chest,
                    "click " + chest, "wait 0.5", "click " + buy, "wait 1.5", "click " + chest, "wait 0.5", "click " + buy, "wait 0.5",
                    "tree " + Main + "WhiteWoolframe", "tree " + chest, "tree Canvas/UI_Message(Clone)"), sid: "t-econ-shop");

                // Seven cards on the prop tab make three pages, and the entrance ends on the last.
                Assert.Matches(@"PageIndex\s+IndexImage\(Clone\)\[0\] \[sprite home_circular2\]\s+IndexImage\(Clone\)\[1\] \[sprite home_circular2\]\s+IndexImage\(Clone\)\[2\] \[sprite home_circular\](?!\s+IndexImage)",
                    Player.After(output, "tree " + ShopBg + "Panel_prop/PageIndex"));
                // With index 1, After returns the second dump of the same path, so the card is
                // read before and after the first purchase.
                Assert.Matches(@"Name ""虫子""\s+Image \[sprite 101\]\s+Image_Half\s+Price\s+Text ""60""", Player.After(output, "tree " + card));
                Assert.Matches(@"Btn_buy\s+Text ""60""[\s\S]*name ""虫子""", Player.After(output, "tree " + ShopBg + "BuyPopup"));
                Assert.Matches(@"Name ""虫子""\s+Image \[sprite 101\]\s+Price\s+Text ""120""", Player.After(output, "tree " + card, 1));
                Assert.Contains("该道具数量已达到上限", Player.After(output, "tree Canvas/UI_Message(Clone)"));
                Assert.Matches(@"Name ""普通宝箱""\s+Image \[sprite 1001\]\s+Image_Half\s+Price\s+Text ""750""", Player.After(output, "tree " + chest));
                Assert.Matches(@"Name ""普通宝箱""\s+Image \[sprite 1001\]\s+Price\s+Text ""1500""", Player.After(output, "tree " + chest, 1));
                Assert.Contains("Text \"190\"", Player.After(output, "tree " + Main + "WhiteWoolframe"));
                Assert.Contains("羊毛数量不够", Player.After(output, "tree Canvas/UI_Message(Clone)", 1));
                string[] buys = Player.Replies("econ_shop", "wool.shopHandler.buyFromMarket");
                Assert.Equal(2, buys.Length);
                Assert.Contains("{\"objectId\":101,\"count\":999}", buys[0]);
                // The second reply carries the remaining wool, id 1 at 190, next to the new chest.
                Assert.Contains("{\"objectId\":1,\"count\":190},{\"objectId\":1001,\"count\":1}", buys[1]);
            }
        }

        public class BackpackUse
        {
            /// <summary>
            /// Opens two chests, uses buff 307 on the pasture and 303 on the player, then submits a
            /// new name with card 3001. Along the way it reads the list, the reward panels, the
            /// tips and the buff panel. The time patterns accept either of two neighbouring values.
            /// </summary>
            [Fact]
            public void BackpackOpensChestsUsesBuffsAndTheRenameCard()
            {
                string use = Bag + "InfoPanel/Bg/Btn_use", treasure = "Canvas/UI_TreasurePanel(Clone)", tip = "tree Canvas/UI_Tip(Clone)";
                string output = Player.Run(Lines("wait 10", "click " + Main + "Btn_Backpack", "wait 0.6", "tree " + Rows.TrimEnd('/'),
                    "click " + Rows + "1001/Bg", "wait 0.4", "click " + use, "wait 3.5", "tree " + treasure, "click " + treasure + "/Bg/Btn_ok",
                    "click " + Main + "Btn_Backpack", "wait 0.6", "click " + Rows + "1002/Bg", "wait 0.4", "click " + use, "wait 3.5",
                    "tree " + treasure, "click " + treasure + "/Bg/Btn_ok",
                    "click " + Main + "Btn_Backpack", "wait 0.6", "click " + Rows + "307/Bg", "wait 0.4", "click " + use, "wait 1", tip,
                    "click " + Rows + "303/Bg", "wait 0.4", "click " + use, "wait 1", tip, "tree " + Main + "BuffInfoPanel",
                    "click " + Rows + "3001/Bg", "wait 0.4", "click " + use, "wait 2.5", "tree Canvas/UI_SetNamePanel(Clone)",
                    "type Canvas/UI_SetNamePanel(Clone) 背包新名", "click Canvas/UI_SetNamePanel(Clone)/Bg/Btn_ReNameEnSure", "wait 1",
                    "tree Canvas/UI_Message(Clone)"), sid: "t-econ-bag");

                string list = Player.After(output, "tree " + Rows.TrimEnd('/'));
                // Rows are named by item id, so lines holding only digits give the list order.
                Assert.Equal(new[] { "1001", "1002", "1", "201", "202", "303", "307", "3001" },
                    Regex.Matches(list, @"^\s+(\d+)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
                Assert.Matches(@"Image_Item \[sprite 1\]\s+Text_num ""999""", list);
                Assert.Matches(@"num ""3""\s+name ""个人道具碎片""", Player.After(output, "tree " + treasure));
                Assert.Matches(@"num ""1""\s+name ""屠刀""", Player.After(output, "tree " + treasure, 1));
                Assert.Matches("超级羊饲料</color>有效时间增加到<color=#62DEFFFF>1[12]小时", Player.After(output, tip));
                Assert.Matches("神偷手套</color>有效时间增加到<color=#62DEFFFF>1[45]分钟", Player.After(output, tip, 1));
                Assert.Matches(@"307\s+BuffTime ""1[12]小时""[\s\S]*303\s+BuffTime ""1[45]分钟""", Player.After(output, "tree " + Main + "BuffInfoPanel"));
                // The negative lookahead requires Btn_Cancel without the [disabled] mark.
                Assert.Matches(@"Btn_ReNameEnSure\s+Btn_Cancel(?! \[disabled\])", Player.After(output, "tree Canvas/UI_SetNamePanel(Clone)"));
                Assert.Contains("设置成功", Player.After(output, "tree Canvas/UI_Message(Clone)"));
                // Both chest openings must be answered with 200, each buff route used exactly
                // once, and the rename body checked in the server log.
                Assert.Equal(2, Player.Replies("econ_bag", "wool.shopHandler.openChest").Count(l => l.Contains(" 200 ")));
                Assert.Contains("\"objectId\":307", Assert.Single(Player.Replies("econ_bag", "wool.buffHandler.usePastureBuff")));
                Assert.Contains("\"objectId\":303", Assert.Single(Player.Replies("econ_bag", "wool.buffHandler.useUserBuff")));
                Assert.Contains(" 200 ", Assert.Single(Player.Replies("econ_bag", "wool.userHandler.changeNickName")));
                Assert.Contains("<- wool.userHandler.changeNickName {\"newNickName\":\"背包新名\"}", Player.ServerLog);
            }
        }

        public class BackpackDecompose
        {
            /// <summary>
            /// Item 201 shows attack and no Use button. Three adds and one deduct leave the count
            /// at 2, and decomposing leaves 1 in its row. Item 303 shows Use, Decompose and rarity,
            /// and OK pressed twice gives one success tip and one refusal. The replies are 200, 200
            /// and 800, in that order.
            /// </summary>
            [Fact]
            public void BackpackDecomposesTheChosenCountAndShowsARefusal()
            {
                string info = Bag + "InfoPanel", count = Bag + "DecomposePanel/Bg/Text_Num", ok = "click " + Bag + "DecomposePanel/Bg/Btn_ok";
                string output = Player.Run(Lines("wait 10", "click " + Main + "Btn_Backpack", "wait 0.6", "click " + Rows + "201/Bg", "wait 0.4",
                    "tree " + info, "click " + info + "/Bg/Btn_decompose", "wait 0.4", "click " + count + "/Btn_add", "click " + count + "/Btn_add",
                    "click " + count + "/Btn_add", "click " + count + "/Btn_deduct", "tree " + count, ok, "wait 1",
                    "tree Canvas/UI_Tip(Clone)", "tree " + Rows + "201", "click " + Rows + "303/Bg", "wait 0.4", "tree " + info,
                    "click " + info + "/Bg/Btn_decompose", "wait 0.4", ok, ok, "wait 1", "tree Canvas/UI_Tip(Clone)",
                    "tree Canvas/UI_Message(Clone)"), sid: "t-econ-bag2");

                string attack = Player.After(output, "tree " + info);
                Assert.Contains("Text \"攻击力\"", attack);
                Assert.DoesNotContain("Btn_use", attack);
                Assert.Contains("Text_Num \"2\"", Player.After(output, "tree " + count));
                Assert.Contains("牧场道具碎片+4", Player.After(output, "tree Canvas/UI_Tip(Clone)"));
                Assert.Contains("Text_num \"1\"", Player.After(output, "tree " + Rows + "201"));
                Assert.Matches(@"Btn_use[\s\S]*Btn_decompose[\s\S]*Text ""稀有度""", Player.After(output, "tree " + info, 1));
                Assert.Contains("特殊道具碎片+37", Player.After(output, "tree Canvas/UI_Tip(Clone)", 1));
                Assert.Contains("分解失败！", Player.After(output, "tree Canvas/UI_Message(Clone)"));
                Assert.Equal(new[] { "200", "200", "800" }, Player.Replies("econ_bag2", "wool.shopHandler.decomposeObject").Select(l => l.Split(' ')[2]));
                // The server receives objectId and count as strings.
                Assert.Contains("<- wool.shopHandler.decomposeObject {\"objectId\":\"201\",\"count\":\"2\"}", Player.ServerLog);
            }
        }

        public class BuffList
        {
            [Fact]
            public void BuffListAsksUserThenPastureBuffsAndShowsTheirTimeLeft()
            {
                // Both buffs 302 and 307 must show six-digit hour counts.
                string output = Player.Run(Lines("wait 10", "tree " + Main + "BuffInfoPanel"), sid: "t-econ-buff");

                Assert.Matches(@"302\s+BuffTime ""\d{6}小时""\s+Image \[sprite 302\]\s+307\s+BuffTime ""\d{6}小时""\s+Image \[sprite 307\]", output);
                string log = Player.ServerLog;
                int user = log.IndexOf("-> wool.buffHandler.getUserBuff 200 econ_buff ");
                // A missing second reply gives -1, which is not greater than user, so it fails as
                // well.
                Assert.True(user >= 0 && log.IndexOf("-> wool.buffHandler.getPastureBuff 200 econ_buff ") > user, log);
            }
        }

        // Makes engine objects in this process, so it runs apart from the parallel tests.
        [Collection("Engine")]
        public class BuffTimer
        {
            /// <summary>
            /// Each MoveNext of Timer stands for one tick. 2.5 h left shows 2 hours. 90 s shows 1
            /// minute, then 0, stays visible one more tick, and on the fourth call ends, hides its
            /// text and leaves buffProperty. Setting timerVersion to 1 after two ticks makes the
            /// old enumerator end on its next call with the text shown and the entry still
            /// registered.
            /// </summary>
            [Fact]
            public void BuffEntryCountsDownAMinuteATickAndLeavesThePanelAtExpiry()
            {
                var panel = new UI_BuffPanel();
                UI_BuffInfo hours = Entry(panel, PropertyID.Fodder, DateTime.Now.AddHours(2.5));
                Assert.True(Timer(hours).MoveNext());
                Assert.Equal("2小时", Text(hours).text);

                UI_BuffInfo minutes = Entry(panel, PropertyID.Thief, DateTime.Now.AddSeconds(90));
                IEnumerator timer = Timer(minutes);
                Assert.True(timer.MoveNext());
                Assert.Equal("1分钟", Text(minutes).text);
                Assert.True(timer.MoveNext());
                Assert.Equal("0分钟", Text(minutes).text);
                Assert.True(timer.MoveNext());
                Assert.True(Text(minutes).gameObject.activeSelf);
                Assert.False(timer.MoveNext());
                Assert.False(Text(minutes).gameObject.activeSelf);
                Assert.False(panel.buffProperty.ContainsKey(PropertyID.Thief));

                UI_BuffInfo refreshed = Entry(panel, PropertyID.Plunder, DateTime.Now.AddSeconds(30));
                IEnumerator old = Timer(refreshed);
                Assert.True(old.MoveNext() && old.MoveNext());
                typeof(UI_BuffInfo).GetField("timerVersion", Hidden).SetValue(refreshed, 1);
                Assert.False(old.MoveNext());
                Assert.True(Text(refreshed).gameObject.activeSelf);
                Assert.True(panel.buffProperty.ContainsKey(PropertyID.Plunder));
            }

            // An entry as UI_BuffPanel makes it, without starting its coroutine on the game's loop;
            // each MoveNext of its Timer stands for one 60 s tick.
            static UI_BuffInfo Entry(UI_BuffPanel panel, PropertyID id, DateTime until)
            {
                // GetUninitializedObject runs no constructor or field initializer, so the fields
                // Timer uses are set by hand below. Every other field, timerVersion included,
                // keeps its default.
                var entry = (UI_BuffInfo)RuntimeHelpers.GetUninitializedObject(typeof(UI_BuffInfo));
                var go = new GameObject(((int)id).ToString());
                typeof(UIBase).GetField("_root", Hidden).SetValue(entry, go.transform);
                typeof(UI_BuffInfo).GetField("text_Time", Hidden).SetValue(entry, go.AddComponent<Text>());
                typeof(UI_BuffInfo).GetField("id", Hidden).SetValue(entry, id);
                typeof(UI_BuffInfo).GetField("ui_buffPanel", Hidden).SetValue(entry, panel);
                // The end time is local time from DateTime.Now, written in the invariant
                // yyyy-MM-dd HH:mm:ss form.
                entry.time = until.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Registered so that the removal at expiry can be seen.
                panel.buffProperty[id] = entry;
                return entry;
            }

            static IEnumerator Timer(UI_BuffInfo entry)
            {
                return (IEnumerator)Call(entry, "Timer");
            }

            static Text Text(UI_BuffInfo entry)
            {
                return (Text)typeof(UI_BuffInfo).GetField("text_Time", Hidden).GetValue(entry);
            }
        }

        // Item slot, shop, backpack and factory rules, in-process on the engine stand-in with the
        // game's statics; the player's items and pasture are put back after each case.
        [Collection("Engine")]
        public class Panels
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            // A TaskHelper whose coroutines run on the engine's frames: a GameManager switched off
            // before its Start, so none of the game's systems begin.
            static void Coroutines()
            {
                // AddComponent already runs Awake; disabling before any frame holds back only
                // Start.
                new GameObject("EconomyTests.GameManager").AddComponent<GameManager>().enabled = false;
            }

            // A UI object whose root is a placeholder, so finds under it answer blank objects.
            static UIBase Holder(string name)
            {
                var holder = new UIBase();
                ComponentKit.Set(holder, "_root", GameObject.Find(name).transform);
                return holder;
            }

            /// <summary>
            /// Keys the given items by propertyId and puts in a fresh pasture for the length of
            /// test. Both are restored in finally, even when an assertion fails. Two items sharing
            /// an id make ToDictionary throw before anything is swapped.
            /// </summary>
            static void WithItems(Action test, params Property[] items)
            {
                GameInfo info = GameInfo.Instance();
                var saved = (info.myProperty, info.myPasture);
                info.myProperty = items.ToDictionary(p => p.propertyId);
                info.myPasture = new Pasture(2, "p", Vector2.zero, 0, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 9);
                AudioManager.SetAudioSystem(new AudioSystem());
                try
                {
                    test();
                }
                finally
                {
                    (info.myProperty, info.myPasture) = saved;
                }
            }

            /// <summary>
            /// The slot starts empty and is given a mortar twice, after which the toggle, icon and
            /// text must all show. One press of Use must add exactly one queued getPastureById
            /// request, and answering it with 500 settles that request inside WithItems.
            /// </summary>
            [Fact]
            public void ItemSlotShowsAnItemGivenAfterAnEmptyStartAndUsesItOncePerPress()
            {
                var panel = new UI_ItemPanel(null);
                ComponentKit.Set(panel, "_root", GameObject.Find("EconomyTests.ItemPanel").transform);
                panel.FindChild<UI_AttackGame>().Initial();
                panel.animShaderObj = new GameObject("EconomyTests.Shader");
                var target = new GameObject("EconomyTests.Target").AddComponent<PastureController>();
                target.pasture = new Pasture(1, "p", Vector2.zero, 0, new BigGun(1), new CityWall(1), new Fence(1), new WareHouse(1), new Meadow(1), 9);
                ComponentKit.Set(panel, "pastureController", target);
                var slot = new UI_Item();
                // The slot reaches the panel through GetParent, which reads the field SetParent
                // writes.
                ComponentKit.SetParent(slot, panel);
                const string route = "wool.pastureHandler.getPastureById";
                WithItems(() =>
                {
                    slot.InitInfo(null, PropType.Pasture);
                    slot.InitInfo(new Property(PropertyID.Mortar, 2), PropType.Pasture);
                    slot.InitInfo(new Property(PropertyID.Mortar, 2), PropType.Pasture);
                    Assert.All(new[] { "Bg/Toggle", "Bg/Icon", "Bg/Text" }, path => Assert.True(slot.Root.Find(path).gameObject.activeSelf, path));
                    int before = Queued.Count(route);
                    slot.Root.Find("Bg/Toggle/Btn_use").GetComponent<Button>().onClick.Invoke();
                    Assert.Equal(before + 1, Queued.Count(route));
                    Queued.Answer(route, "{\"code\":500}");
                });
                ComponentKit.Drop(panel.animShaderObj, target.gameObject);
            }

            /// <summary>
            /// An empty commodity list must leave the page index without dots. The prop tab's
            /// entrance coroutine is pumped by hand with MoveNext and must run to its end without
            /// throwing.
            /// </summary>
            [Fact]
            public void ShopWithNoPropCardsEntersThePropTabWithoutPageDots()
            {
                Coroutines();
                var shop = new UI_ShopPanel();
                shop.Initial();
                Call(shop, "DisplayCommodities", new System.Collections.Generic.List<Commodity>());
                Assert.Equal(0, shop.Root.Find("Bg/Panel_prop/PageIndex").childCount);
                IEnumerator entrance = (IEnumerator)Call(shop, "ShowPropPanel");
                while (entrance.MoveNext())
                {
                }
            }

            /// <summary>
            /// Integer halving turns 15 into 7. Two buys answered 0.25 s apart must end at the full
            /// price of 15, not 7 × 2 = 14.
            /// </summary>
            [Fact]
            public void DiscountedOddPriceComesBackWholeAfterTwoQuickBuys()
            {
                Coroutines();
                var shop = new UI_ShopPanel();
                shop.Initial();
                var worm = new Commodity(PropertyID.Worm, 15, ConsumeType.Wool, 1);
                var card = new UI_ShopProp(worm, shop.Root.Find("Bg/Panel_prop/Scroll View/Viewport/Content"));
                card.Initial();
                ComponentKit.SetParent(card, shop);
                Assert.Equal(7, worm.price);
                WithItems(() =>
                {
                    card.OnBuyClick();
                    Queued.Answer("wool.shopHandler.buyFromMarket", "{\"code\":200,\"result\":[{\"objectId\":1,\"count\":93},{\"objectId\":101,\"count\":1}]}");
                    ComponentKit.Run(0.25f);
                    card.OnBuyClick();
                    Queued.Answer("wool.shopHandler.buyFromMarket", "{\"code\":200,\"result\":[{\"objectId\":1,\"count\":86},{\"objectId\":101,\"count\":2}]}");
                    ComponentKit.Run(1f);
                    Assert.Equal(15, worm.price);
                }, new Property(PropertyID.Wool, 100));
            }

            // The player opens another item's decompose panel before the reply to the first comes.
            [Fact]
            public void DecomposeReplyTakesTheItemAndCountThatWereSent()
            {
                // The request goes out for mortar × 2, then the panel's item and count switch to
                // shield × 1 before the reply. The reply must still take 2 from mortar (3 → 1) and
                // leave shield at 2.
                var bag = new UI_BackpackPanel();
                bag.Initial();
                Property mortar = new Property(PropertyID.Mortar, 3), shield = new Property(PropertyID.Shield, 2);
                WithItems(() =>
                {
                    bag.InitProp();
                    ComponentKit.Set(bag, "property", mortar);
                    ComponentKit.Set(bag, "decomposeNum", 2);
                    Call(bag, "DecomposeProp");
                    ComponentKit.Set(bag, "property", shield);
                    ComponentKit.Set(bag, "decomposeNum", 1);
                    Queued.Answer("wool.shopHandler.decomposeObject", "{\"code\":200,\"result\":[{\"objectId\":2002,\"count\":4}]}");
                    Assert.Equal((1, 2), (mortar.num, shield.num));
                }, mortar, shield);
            }

            // A job whose time ran out while the game was closed is asked for at once; a failed
            // answer is asked again 2 s later; a refused make unlocks paging.
            [Fact]
            public void FactoryAsksForAJobPastItsTimeUntilItIsMadeAndUnlocksARefusedMake()
            {
                // The first reply, 3001, names item 201 started ten minutes ago, so the panel asks
                // again at once and gets 500. The retry 2 s later, inside 9 frames = 2.25 s, gets
                // 200, which ends the job and credits one mortar. The tween is killed so it stops
                // acting after the case.
                const string state = "wool.shopHandler.getJunctionState";
                Coroutines();
                UIBase main = Holder("EconomyTests.Main");
                var panel = new UI_FactoryPanel();
                ComponentKit.SetParent(panel, main);
                WithItems(() =>
                {
                    panel.Initial();
                    string started = DateTime.Now.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    Queued.Answer(state, "{\"code\":3001,\"result\":{\"startTime\":\"" + started + "\",\"objectId\":201}}");
                    Queued.Answer(state, "{\"code\":500}");
                    ComponentKit.Run(2.25f);
                    Queued.Answer(state, "{\"code\":200,\"result\":{\"objectId\":201,\"count\":1}}");
                    Assert.Equal("End", ComponentKit.Get<object>(panel, "makeState").ToString());
                    Assert.Equal(1, GameInfo.Instance().myProperty[PropertyID.Mortar].num);
                    DG.Tweening.TweenExtensions.Kill(ComponentKit.Get<DG.Tweening.Sequence>(panel, "seq"));

                    // A panel with no job (404) whose make is refused with 800 must leave both
                    // paging buttons interactable.
                    var idle = new UI_FactoryPanel();
                    ComponentKit.SetParent(idle, main);
                    idle.Initial();
                    Queued.Answer(state, "{\"code\":404}");
                    idle.OnMakeBtnClick();
                    Queued.Answer("wool.shopHandler.junction", "{\"code\":800}");
                    Assert.True(ComponentKit.Get<Button>(idle, "btn_left").interactable && ComponentKit.Get<Button>(idle, "btn_right").interactable);
                }, new Property(PropertyID.Wool, 5000), new Property(PropertyID.Debris_Pasture, 50));
            }
        }

        public class Factory
        {
            // Three phones on one account: B claims the seeded finished job and is refused later, A
            // makes an item and waits for it, C signs in while A's job runs and resumes its countdown.
            [Fact]
            public void FactoryMakesAnItemRefusesASecondJobAndResumesARunningOne()
            {
                // All three runs use this one sid and read replies for the same account.
                const string sid = "t-econ-factory";
                string open = "click " + Main + "Btn_Factory", make = Works + "Btn_make";
                Tasks.Task<string> b = Tasks.Task.Run(() => Player.Run(Lines("wait 10", open, "wait 0.6", "tree " + Works + "Anim", "wait 1.5",
                    "click " + Works + "Btn_left", "click " + Works + "Btn_left", "tree " + Works + "debris", "tree " + Works + "wool", "tree " + make, "click " + make,
                    "click " + Works + "Btn_right", "click " + Works + "Btn_right", "click " + Works + "Btn_right", "tree " + make,
                    "wait 13", "click " + make, "wait 1", "tree Canvas/UI_Message(Clone)"), sid: sid));
                // The 3 s head start lets B claim the seeded finished job before A signs in.
                Thread.Sleep(3000);
                Tasks.Task<string> a = Tasks.Task.Run(() => Player.Run(Lines("wait 12", open, "wait 0.6", "click " + Works + "Btn_left",
                    "tree " + Works + "InfoPanel", "click " + Works + "Btn_right", "tree " + make, "click " + make, "wait 2.2",
                    "tree " + Works + "Time", "tree " + Main + "Btn_Factory", "wait 31", "tree " + Works + "Anim"), sid: sid));
                // C waits for an accepted junction, so it signs in while A's job runs; SpinUntil
                // returns false after 60 s, which fails the test.
                Assert.True(SpinWait.SpinUntil(() => Player.Replies("econ_factory", "wool.shopHandler.junction").Any(l => l.Contains(" 200 ")), 60000));
                string c = Player.Run(Lines("wait 10", open, "wait 0.6", "tree " + Works.TrimEnd('/')), sid: sid);
                string outB = b.Result, outA = a.Result;

                // B sees the finished 205 item, 20 of 20 debris and 800 wool, and a make button in
                // its btn1 sprite that refuses clicks. Three pages right, the button has the
                // normal sprite, and the make 13 s later is refused with a message.
                Assert.Contains("Item [sprite 205]", Player.After(outB, "tree " + Works + "Anim"));
                Assert.Contains("Text \"20<color=#C56721FF> / </color>20\"", Player.After(outB, "tree " + Works + "debris"));
                Assert.Contains("Text \"800\"", Player.After(outB, "tree " + Works + "wool"));
                Assert.Contains("Btn_make [sprite home_factory_btn1]", Player.After(outB, "tree " + make));
                Assert.Contains("not clickable", Player.After(outB, "click " + make));
                Assert.Contains("Btn_make [sprite home_factory_btn]", Player.After(outB, "tree " + make, 1));
                Assert.Contains("服务器无响应", Player.After(outB, "tree Canvas/UI_Message(Clone)"));
                Assert.Contains("Text_name \"掠夺专家\"", Player.After(outA, "tree " + Works + "InfoPanel"));
                Assert.Contains("Btn_make [sprite home_factory_btn]", Player.After(outA, "tree " + make));
                Assert.Matches(@"Text ""2\d<color=#FFFFFFFF>秒</color>""", Player.After(outA, "tree " + Works + "Time"));
                Assert.Contains("Image_Anim", Player.After(outA, "tree " + Main + "Btn_Factory"));
                Assert.Contains("Item [sprite 201]", Player.After(outA, "tree " + Works + "Anim"));
                string resumed = Player.After(c, "tree " + Works.TrimEnd('/'));
                Assert.Matches(@"Text ""[12]\d<color=#FFFFFFFF>秒</color>""", resumed);
                Assert.Contains("Btn_left [disabled]", resumed);
                Assert.Contains("Text_name \"迫击炮弹\"", resumed);
                // Exactly two junction replies come back, the accepted 200 before the refused 800.
                Assert.Equal(new[] { "200", "800" }, Player.Replies("econ_factory", "wool.shopHandler.junction").Select(l => l.Split(' ')[2]));
                string[] states = Player.Replies("econ_factory", "wool.shopHandler.getJunctionState");
                Assert.Contains(states, l => l.Contains(" 200 ") && l.Contains("{\"objectId\":205,\"count\":1}"));
                Assert.Contains(states, l => l.Contains(" 3001 ") && l.Contains("\"objectId\":201"));
                Assert.Contains(states, l => l.Contains(" 200 ") && l.Contains("{\"objectId\":201,\"count\":1}"));
            }

            /// <summary>
            /// GetPropertyID and GetIndex are inverse over slots 0–16. Slots 0–4 hold pasture
            /// items, 5–11 personal and 12–16 special, and each needs debris and time. Outside that
            /// range the id is None, and NormalBox, which has no slot, maps to 0.
            /// </summary>
            [Fact]
            public void FactorySlotsMapBothWaysAndFollowTheFragmentRanges()
            {
                var panel = new UI_FactoryPanel();
                Func<int, PropertyID> item = i => (PropertyID)Call(panel, "GetPropertyID", i);
                Func<PropertyID, int> slot = id => (int)Call(panel, "GetIndex", id);
                for (int i = 0; i < 17; i++)
                {
                    Property p = Property.GetConstProperty(item(i));
                    Assert.Equal(i, slot(item(i)));
                    // Example: slot 7 fails i < 5 and passes i < 12, so it must be Personal.
                    Assert.Equal(i < 5 ? PropType.Pasture : i < 12 ? PropType.Personal : PropType.Special, p.propType);
                    Assert.True(p.needDebris > 0 && p.makeTime > 0, p.ToString());
                }
                Assert.Equal(17, Enumerable.Range(0, 17).Select(item).Distinct().Count());
                Assert.Equal(PropertyID.None, item(17));
                Assert.Equal(PropertyID.None, item(-1));
                Assert.Equal(0, slot(PropertyID.NormalBox));
            }
        }
    }
}
