// Stand-in for the game's server: plain in-memory game state, the route handlers. Each answers
// the fields and codes the client reads; the numbers are fixed rules, not the real
// game's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    public partial class Game
    {
        readonly Dictionary<string, Func<Req, JsonObject>> routes = new Dictionary<string, Func<Req, JsonObject>>();
        readonly HashSet<string> open = new HashSet<string>();   // routes allowed before ENTER

        void InitRoutes()
        {
            Route("connector.userHandler.login", Login, true);
            Route("connector.userHandler.UCGameLogin", LoginUc, true);
            Route("connector.entryHandler.enter", Enter, true);
            Route("connector.entryHandler.getServerTime", r => Ok(O("time", T(DateTime.Now))), true);
            Route("connector.entryHandler.logOut", LogOut);
            Route("connector.userHandler.setRandomName", r => Ok(O("nickname", RandomName())));
            Route("connector.userHandler.updatePersonalInfo", r => SetName(r, r.S("nickName"), false));
            Route("wool.userHandler.changeNickName", r => SetName(r, r.S("newNickName"), true));
            Route("wool.userHandler.gps", Gps);
            Route("wool.userHandler.getMyFriends", MyFriends);
            Route("wool.shopHandler.getObjectInfo", r => Ok(A(r.P.Items.Where(kv => kv.Value > 0 || kv.Key <= 2).OrderBy(kv => kv.Key).Select(kv => (object)Count(r.P, kv.Key)))));
            Route("wool.shopHandler.getFragmentOnMap", FragmentMap);
            Route("wool.shopHandler.fetchFragment", FetchFragment);
            Route("wool.shopHandler.consumeObject", Consume);
            Route("wool.shopHandler.openChest", OpenChest);
            Route("wool.shopHandler.decomposeObject", Decompose);
            Route("wool.shopHandler.getDailyMarketList", r => Ok(A(market)));
            Route("wool.shopHandler.getDailyMarketBuyLogList", r => Ok(A(TodayBuys(r.P).Select(id => (object)O("objectId", id)))));
            Route("wool.shopHandler.buyFromMarket", Buy);
            Route("wool.shopHandler.junction", Junction);
            Route("wool.shopHandler.getJunctionState", JunctionState);
            Route("wool.pastureHandler.getUserPasture", r => Ok(r.P.Pasture == null ? (object)new JsonArray() : PastureJson(r.P)));
            Route("wool.pastureHandler.createNewPasture", CreatePasture);
            Route("wool.pastureHandler.getPastureById", PastureInfo);
            Route("wool.pastureHandler.getNearbyPasture", r => Nearby(r, false));
            Route("wool.pastureHandler.rescanNearbyPasture", r => Nearby(r, true));
            Route("wool.pastureHandler.getLastRescanTime", r => Ok(O("rescanTime", T(r.P.RescanTime))));
            Route("wool.pastureHandler.shear", Shear);
            Route("wool.pastureHandler.markPasture", Mark);
            Route("wool.pastureHandler.removePastureMark", Unmark);
            Route("wool.pastureHandler.movePasture", Move);
            Route("wool.pastureHandler.steal", Steal);
            Route("wool.pastureHandler.attack", Attack);
            Route("wool.pastureHandler.upgradeBuilding", UpgradeBuilding);
            Route("wool.pastureHandler.repairWall", r => Repair(r, true));
            Route("wool.pastureHandler.repairPasture", r => Repair(r, false));
            Route("wool.pastureHandler.upgradePasture", UpgradePasture);
            Route("wool.pastureHandler.getUserPastureLog", r => Ok(A(r.P.Mails.Take(20))));
            Route("wool.buffHandler.getUserBuff", r => Ok(BuffList(r.P.Buffs, null)));
            Route("wool.buffHandler.getPastureBuff", r => Ok(r.P.Pasture == null ? new JsonArray() : BuffList(r.P.Pasture.Buffs, r.P.Pasture)));
            Route("wool.buffHandler.useUserBuff", r => UseBuff(r, false));
            Route("wool.buffHandler.usePastureBuff", r => UseBuff(r, true));
            Route("friend.friendHandler.getFriendLog", r => Ok(A(r.P.Requests.Select(ByAccount).Where(x => x != null).Select(x => (object)O("nickName", x.NickName, "exp", x.Exp)))));
            Route("friend.friendHandler.find", FindFriend);
            Route("friend.friendHandler.applyFriend", ApplyFriend);
            Route("friend.friendHandler.agreeFriend", AgreeFriend);
            Route("friend.friendHandler.deleteFriend", DeleteFriend);
            Route("chat.chatHandler.sendPrivateMessage", Chat);
            Route("wool.checkoutHandler.getCheckoutStatus", CheckoutStatus);
            Route("wool.checkoutHandler.checkout", Checkout);
            Route("wool.questHandler.getQuestStatus", r => Ok(A(Quests.Select(q => (object)O("questId", q.Id, "progress", Progress(r.P, q.Id))))));
            Route("wool.questHandler.questIsFinshed", r => Ok(O("isRewarded", r.P.Rewarded.Contains(r.I("questId")) ? "1" : "0")));
            Route("wool.questHandler.finishQuest", FinishQuest);
            Route("wool.rankHandler.rankByExp", r => Rank(x => x.Exp, "exp"));
            Route("wool.rankHandler.rankByWool", r => Rank(x => x.Get(Wool), "count"));
            Route("wool.rankHandler.rankByAttack", r => Rank(x => x.Attacks, "count(eventId)"));
            Route("wool.rankHandler.rankBySteal", r => Rank(x => x.Steals, "count(eventId)"));
            Route("wool.upgradeAwardHandler.getRedeemedStatu", r => Ok(O("IsRedeemed", NextRedeem(r) > 0)));
            Route("wool.upgradeAwardHandler.redeem", Redeem);
        }

        void Route(string route, Func<Req, JsonObject> handler, bool isOpen = false)
        {
            routes[route] = handler;
            if (isOpen)
            {
                open.Add(route);
            }
        }

        // ---- 1. login and session
        JsonObject Login(Req r)
        {
            string account = r.S("account"), password = r.S("password");
            if (account == "" || password == "")
            {
                return Reply(800);
            }
            Player p = ByAccount(account);
            if (p == null)
            {
                return Reply(101);
            }
            return p.Password != password ? Reply(102) : Ok(O("token", NewToken(p)));
        }

        // A known sid logs its player in; an unknown one creates "uc_" + sid.
        JsonObject LoginUc(Req r)
        {
            string sid = r.S("sid");
            if (sid == "")
            {
                return Reply(800);
            }
            Player p = players.FirstOrDefault(x => x.Sid == sid);
            if (p == null)
            {
                p = NewPlayer("uc_" + sid, sid, true);
                players.Add(p);
            }
            return Ok(O("token", NewToken(p)));
        }

        string NewToken(Player p)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = p;
            return token;
        }

        JsonObject Enter(Req r)
        {
            Player p;
            if (!tokens.TryGetValue(r.S("token"), out p))
            {
                return Reply(500);
            }
            Bind(r.Conn, p);
            return Ok(O("account", p.Account, "nickName", p.NickName, "exp", p.Exp));
        }

        JsonObject LogOut(Req r)
        {
            Unbind(r.Conn);
            return Ok();
        }

        JsonObject Gps(Req r)
        {
            double lon = r.D("longitude"), lat = r.D("latitude");
            if (!double.IsNaN(lon) && !double.IsNaN(lat) && (lon != 0 || lat != 0))
            {
                r.P.GpsLon = lon;
                r.P.GpsLat = lat;
                r.P.HasGps = true;
                Action held = r.P.OnFirstGps;
                r.P.OnFirstGps = null;
                held?.Invoke();
            }
            return Ok();
        }

        // ---- 3. nickname: 500 when taken (by a name or an account); a rename spends a rename card.
        string RandomName()
        {
            List<string> free = RandomNames.Where(n => !NameTaken(n, null)).ToList();
            return free.Count > 0 ? free[random.Next(free.Count)] : RandomNames[random.Next(RandomNames.Length)] + random.Next(100, 1000);
        }

        JsonObject SetName(Req r, string name, bool card)
        {
            if (name == "")
            {
                return Reply(800);
            }
            if (NameTaken(name, r.P))
            {
                return Reply(500);
            }
            if (card)
            {
                if (r.P.Get(RenameCard) < 1)
                {
                    return Reply(800);
                }
                r.P.Add(RenameCard, -1);
            }
            r.P.NickName = name;
            return Ok();
        }

        // ---- 2. player load: the fragments on the map; an emptied map refills after an hour.
        JsonObject FragmentMap(Req r)
        {
            Player p = r.P;
            if (p.Fragments.Count == 0 && DateTime.Now - p.FragTime >= TimeSpan.FromHours(1))
            {
                foreach (int id in new[] { 2001, 2002, 2003 })
                {
                    p.Fragments[p.NextFragment++] = id;
                }
                p.FragTime = DateTime.Now;
            }
            JsonObject o = new JsonObject();
            foreach (KeyValuePair<int, int> kv in p.Fragments.OrderBy(kv => kv.Key))
            {
                o[kv.Key.ToString()] = kv.Value.ToString();
            }
            o["generateTime"] = T(p.FragTime);   // last: the client stops reading there
            return Ok(o);
        }

        JsonObject FetchFragment(Req r)
        {
            int index = r.I("index"), id;
            if (!r.P.Fragments.TryGetValue(index, out id))
            {
                return Reply(800);
            }
            r.P.Fragments.Remove(index);
            r.P.Add(id, 1);
            return Ok(Count(r.P, id));
        }

        // The pasture is made at the player's reported fix: before the first gps report the reply waits for it.
        JsonObject CreatePasture(Req r)
        {
            Player p = r.P;
            if (p.Pasture == null && !p.HasGps)
            {
                p.OnFirstGps = () => r.Later(CreatePasture(r));
                return Held;
            }
            if (p.Pasture == null)
            {
                double dx = Math.Clamp(Zero(r.D("longitudeOffset")), -0.001, 0.001);
                double dy = Math.Clamp(Zero(r.D("latitudeOffset")), -0.001, 0.001);
                DateTime now = DateTime.Now;
                p.Pasture = new PastureState
                {
                    Id = nextPastureId++, Level = 1, Durability = PastureMax(1), WallDurability = WallMax(1),
                    Lon = p.GpsLon + dx, Lat = p.GpsLat + dy,
                    LastShear = now, Protection = new DateTime(2000, 1, 1),
                };
            }
            return Ok(PastureJson(p));
        }

        static double Zero(double d)
        {
            return double.IsNaN(d) ? 0 : d;
        }

        // ---- 4. map and pastures
        JsonObject PastureInfo(Req r)
        {
            Player owner = ByPasture(r.I("pastureId"));
            return owner == null ? Reply(404) : Ok(PastureJson(owner));
        }

        // Other players' pastures inside the box, nearest to its centre first, up to max.
        JsonObject Nearby(Req r, bool rescan)
        {
            double e = r.D("longitudeE"), w = r.D("longitudeW"), n = r.D("latitudeN"), s = r.D("latitudeS");
            int max = r.I("max");
            if (double.IsNaN(e) || double.IsNaN(w) || double.IsNaN(n) || double.IsNaN(s))
            {
                return Reply(800);
            }
            if (rescan)
            {
                r.P.RescanTime = DateTime.Now;
            }
            double cx = (e + w) / 2, cy = (n + s) / 2;
            IEnumerable<Player> found = players
                .Where(x => x != r.P && x.Pasture != null)
                .Where(x => x.Pasture.Lon >= Math.Min(e, w) && x.Pasture.Lon <= Math.Max(e, w) && x.Pasture.Lat >= Math.Min(n, s) && x.Pasture.Lat <= Math.Max(n, s))
                .OrderBy(x => Math.Pow(x.Pasture.Lon - cx, 2) + Math.Pow(x.Pasture.Lat - cy, 2))
                .Take(max > 0 ? max : 50);
            return Ok(A(found.Select(x => (object)PastureJson(x))));
        }

        // Shear: WoolProfit(level, damage) wool an hour since the last shear, at most
        // MaxProfitTime(level) = 12 * (level + 1) hours, doubled by Fodder, total kept under
        // TotalWool(level); exp + wool / 10.
        JsonObject Shear(Req r)
        {
            Player p = r.P;
            PastureState q = p.Pasture;
            if (q == null || q.Id != r.I("pastureId"))
            {
                return Reply(800);
            }
            DateTime now = DateTime.Now;
            double hours = Math.Min((now - q.LastShear).TotalHours, 12 * (q.Level + 1));
            long gain = (long)(WoolProfit(q.Level, DamageState(q)) * Math.Max(0, hours) * (Active(q.Buffs, 307) ? 2 : 1));
            long room = new long[] { 0, 150000, 300000, 600000, 1500000, 99999999 }[Math.Clamp(q.Level, 0, 5)] - p.Get(Wool);
            gain = Math.Max(0, Math.Min(gain, room));
            if (gain > 0)
            {
                p.Add(Wool, (int)gain);
                p.Exp += (int)(gain / 10);
                p.Count("shear", (int)gain);
                q.LastShear = now;
            }
            return Ok(A(Count(p, Wool), Count(p, GoldWool), O("exp", p.Exp), O("shearTime", T(q.LastShear))));
        }

        // Marks: at most 5 per pasture.
        JsonObject Mark(Req r)
        {
            PastureState q = r.P.Pasture;
            Player target = ByPasture(r.I("targetPastureId"));
            if (q == null || target == null || target == r.P)
            {
                return Reply(800);
            }
            if (!q.Marks.Contains(target.Pasture.Id))
            {
                if (q.Marks.Count >= 5)
                {
                    return Reply(500);
                }
                q.Marks.Add(target.Pasture.Id);
            }
            return Ok();
        }

        JsonObject Unmark(Req r)
        {
            if (r.P.Pasture == null)
            {
                return Reply(800);
            }
            r.P.Pasture.Marks.Remove(r.I("pastureId"));
            return Ok();
        }

        // Moving costs 1000 wool (the client's check); the pasture goes to the last GPS fix + offset.
        JsonObject Move(Req r)
        {
            Player p = r.P;
            if (p.Pasture == null || p.Get(Wool) < 1000)
            {
                return Reply(800);
            }
            p.Add(Wool, -1000);
            p.Pasture.Lon = (p.HasGps ? p.GpsLon : p.Pasture.Lon) + Math.Clamp(Zero(r.D("longitudeOffset")), -0.001, 0.001);
            p.Pasture.Lat = (p.HasGps ? p.GpsLat : p.Pasture.Lat) + Math.Clamp(Zero(r.D("latitudeOffset")), -0.001, 0.001);
            return Ok(Count(p, Wool));
        }

        // ---- 5. combat
        // Steal: the item's value in wool, at most 20 % of the owner's wool, halved while the
        // thief's own pasture is destroyed; Thief buff adds half again (not taken from the owner).
        // Always succeeds except: 2001 shielded (item spent), 900 owner's HerdingDog
        // (ResultCode.STEAL_FAILED_DOG), 2002 owner has < 10 wool. Exp + 20, one 2001 fragment,
        // one 2003 for items worth 1000+.
        JsonObject Steal(Req r)
        {
            Player p = r.P, owner = ByPasture(r.I("pastureId"));
            int objId = r.I("objId");
            var item = Item(objId);
            if (owner == null || owner == p || item.Kind != 1 || p.Get(objId) < 1)
            {
                return Reply(800);
            }
            if (Shielded(owner.Pasture))
            {
                p.Add(objId, -1);
                return Reply(2001);
            }
            if (Active(owner.Buffs, 302))
            {
                return Reply(900);
            }
            if (owner.Get(Wool) < 10)
            {
                return Reply(2002);
            }
            p.Add(objId, -1);
            int amount = Math.Max(1, Math.Min(item.Value, owner.Get(Wool) / 5));
            int got = p.Pasture != null && DamageState(p.Pasture) == 3 ? amount / 2 : amount;
            int buff = Active(p.Buffs, 303) ? got / 2 : 0;
            int special = item.Value >= 1000 ? 1 : 0;
            owner.Add(Wool, -amount);
            p.Add(Wool, got + buff);
            p.Exp += 20;
            p.Add(2001, 1);
            p.Add(2003, special);
            p.Steals++;
            p.Count("steal", 1);
            p.Count("stealWool", got + buff);
            JsonObject note = Hit(p, owner, objId, amount);
            note["stealAmount"] = amount;
            Push(owner, "onSteal", note);
            return Ok(A(Count(p, Wool), Count(p, objId), O("exp", p.Exp), O("2001", 1, "2003", special), O("buffAmount", buff)));
        }

        // Attack: the item's value × (1 + 0.25 per gun level above 1), on the wall first, the rest
        // on the pasture. The attacker gets damage / 5 wool (halved while their pasture is
        // destroyed; Plunder adds half again), exp + 30, one 2002 fragment, one 2003 for items
        // worth 750+. 900 when shielded.
        JsonObject Attack(Req r)
        {
            Player p = r.P, owner = ByPasture(r.I("targetPastureId"));
            int objId = r.I("objId");
            var item = Item(objId);
            if (owner == null || owner == p || item.Kind != 2 || p.Get(objId) < 1)
            {
                return Reply(800);
            }
            PastureState t = owner.Pasture, mine = p.Pasture;
            if (Shielded(t))
            {
                return Reply(900);
            }
            p.Add(objId, -1);
            int total = (int)(item.Value * (1 + 0.25 * ((mine != null ? mine.Buildings[0] : 1) - 1)));
            int wallDamage = Math.Min(t.WallDurability, total);
            int damage = Math.Min(t.Durability, total - wallDamage);
            t.WallDurability -= wallDamage;
            t.Durability -= damage;
            int got = mine != null && DamageState(mine) == 3 ? total / 10 : total / 5;
            int buff = mine != null && Active(mine.Buffs, 309) ? got / 2 : 0;
            int special = item.Value >= 750 ? 1 : 0;
            p.Add(Wool, got + buff);
            p.Exp += 30;
            p.Add(2002, 1);
            p.Add(2003, special);
            p.Attacks++;
            p.Count("attack", 1);
            p.Count("damage", damage + wallDamage);
            JsonObject note = Hit(p, owner, objId, damage);
            note["damage"] = damage;
            note["wallDamage"] = wallDamage;
            Push(owner, "onAttack", note);
            return Ok(A(Count(p, Wool), Count(p, objId), O("exp", p.Exp),
                O("durability", t.Durability, "wallDurability", t.WallDurability),
                O("durabilityRatio", t.Durability * 100 / PastureMax(t.Level)),
                O("2002", 1, "2003", special), O("buffAmount", buff)));
        }

        // Logs the hit in the owner's mail and gives the push's common fields.
        static JsonObject Hit(Player p, Player owner, int objId, int val)
        {
            string time = T(DateTime.Now);
            int op = p.Pasture != null ? p.Pasture.Id : 0;
            owner.Mails.Insert(0, O("nickName", p.NickName, "objId", objId, "val", val, "time", time, "operatorPastureId", op));
            if (owner.Mails.Count > 50)
            {
                owner.Mails.RemoveAt(50);
            }
            return O("nickName", p.NickName, "time", time, "objId", objId, "pastureId", owner.Pasture.Id, "operatorPastureId", op);
        }

        JsonObject Consume(Req r)
        {
            int id = r.I("objectId"), n = r.I("count");
            if (id <= 2 || n < 1 || r.P.Get(id) < n)
            {
                return Reply(800);
            }
            r.P.Add(id, -n);
            return Ok(Count(r.P, id));
        }

        // ---- 6. buildings: costs as the client's Constant.UpBuildingCost / UpPastureCost and its
        // repair formulas; building upgrade exp + 100, pasture upgrade exp + 500.
        PastureState Own(Req r)
        {
            PastureState q = r.P.Pasture;
            return q != null && q.Id == r.I("pastureId") ? q : null;
        }

        JsonObject UpgradeBuilding(Req r)
        {
            PastureState q = Own(r);
            int b = r.I("buildingId");
            if (q == null || b < 1 || b > 5 || q.Buildings[b - 1] >= 5 || r.P.Get(Wool) < UpBuildingCost(q.Buildings[b - 1]))
            {
                return Reply(800);
            }
            r.P.Add(Wool, -UpBuildingCost(q.Buildings[b - 1]));
            q.Buildings[b - 1]++;
            if (b == 2)
            {
                q.WallDurability = WallMax(q.Buildings[1]);
            }
            r.P.Exp += 100;
            return Ok(A(Count(r.P, Wool), Count(r.P, GoldWool), O("exp", r.P.Exp), O("buildings", Buildings(q))));
        }

        JsonObject Repair(Req r, bool wall)
        {
            PastureState q = Own(r);
            if (q == null)
            {
                return Reply(800);
            }
            int lv = Level(r.P.Exp);
            int cost = wall
                ? (int)Math.Floor((WallMax(q.Buildings[1]) - q.WallDurability) * 5 * (100 - lv) * 0.01f)
                : (int)((PastureMax(q.Level) - q.Durability) * 5 * (100 - lv) * 0.01f);
            if (r.P.Get(Wool) < cost)
            {
                return Reply(800);
            }
            r.P.Add(Wool, -Math.Max(0, cost));
            if (wall)
            {
                q.WallDurability = WallMax(q.Buildings[1]);
            }
            else
            {
                q.Durability = PastureMax(q.Level);
            }
            return Ok(Count(r.P, Wool));
        }

        JsonObject UpgradePasture(Req r)
        {
            PastureState q = Own(r);
            if (q == null || q.Level >= 5 || r.P.Get(Wool) < UpPastureCost(q.Level))
            {
                return Reply(800);
            }
            r.P.Add(Wool, -UpPastureCost(q.Level));
            q.Level++;
            q.Durability = PastureMax(q.Level);
            r.P.Exp += 500;
            return Ok(A(Count(r.P, Wool), Count(r.P, GoldWool), O("exp", r.P.Exp), O("level", q.Level)));
        }

        // ---- 7. items, buffs, shop, factory
        JsonObject OpenChest(Req r)
        {
            int id = r.I("chestId");
            int[] content;
            if (!Chests.TryGetValue(id, out content) || r.P.Get(id) < 1)
            {
                return Reply(800);
            }
            r.P.Add(id, -1);
            r.P.Count("chest", 1);
            JsonArray got = new JsonArray();
            for (int i = 0; i < content.Length; i += 2)
            {
                r.P.Add(content[i], content[i + 1]);
                got.Add(O("objectId", content[i], "count", content[i + 1]));
            }
            return Ok(got);
        }

        // Decompose: each item gives half its making fragments (at least 1) of its kind.
        JsonObject Decompose(Req r)
        {
            int id = r.I("objectId"), n = r.I("count");
            var item = Item(id);
            int frag = FragmentOf(item.Kind);
            if (frag == 0 || n < 1 || r.P.Get(id) < n)
            {
                return Reply(800);
            }
            r.P.Add(id, -n);
            r.P.Add(frag, n * Math.Max(1, item.Debris / 2));
            r.P.Count("decompose", 1);
            return Ok(A(Count(r.P, frag)));
        }

        // Buffs last as the item says (Shield, HerdingDog 8 h, Fodder 12 h, Thief, Plunder 15 min),
        // added to what is left; Shield also sets the pasture's protectionTime.
        JsonObject UseBuff(Req r, bool pasture)
        {
            int id = r.I("buffId");
            PastureState q = pasture ? Own(r) : null;
            if (!(pasture ? PastureBuffIds : UserBuffIds).Contains(id) || r.P.Get(id) < 1 || (pasture && q == null))
            {
                return Reply(800);
            }
            Dictionary<int, DateTime> buffs = pasture ? q.Buffs : r.P.Buffs;
            DateTime from = DateTime.Now, cur;
            if (buffs.TryGetValue(id, out cur) && cur > from)
            {
                from = cur;
            }
            if (id == 301 && q.Protection > from)
            {
                from = q.Protection;
            }
            DateTime until = from.AddMinutes(Item(id).Value);
            buffs[id] = until;
            if (id == 301)
            {
                q.Protection = until;
            }
            r.P.Add(id, -1);
            return Ok(O("objectId", id, "expireTime", T(until)));
        }

        static JsonArray BuffList(Dictionary<int, DateTime> buffs, PastureState q)
        {
            Dictionary<int, DateTime> all = buffs.Where(kv => kv.Value > DateTime.Now).ToDictionary(kv => kv.Key, kv => kv.Value);
            if (q != null && q.Protection > DateTime.Now && !all.ContainsKey(301))
            {
                all[301] = q.Protection;
            }
            return A(all.Select(kv => (object)O("buffId", kv.Key, "expireTime", T(kv.Value))));
        }

        HashSet<int> TodayBuys(Player p)
        {
            if (p.BuyDay != DateTime.Today)
            {
                p.BuyDay = DateTime.Today;
                p.Bought.Clear();
            }
            return p.Bought;
        }

        // Market: the seeded daily list; an entry with count > 0 is half price for the first buy
        // of the day. currencyId 1 pays in wool, any other in gold wool.
        JsonObject Buy(Req r)
        {
            int id = r.I("objectId");
            JsonObject m = market.Cast<JsonObject>().FirstOrDefault(x => Convert.ToInt32(x["objectId"]) == id);
            if (m == null || r.P.Get(id) >= 999)
            {
                return Reply(800);
            }
            HashSet<int> bought = TodayBuys(r.P);
            int cost = Convert.ToInt32(m["cost"]);
            if (Convert.ToInt32(m["count"]) > 0 && !bought.Contains(id))
            {
                cost = (int)Math.Floor(cost / 2.0);
            }
            int currency = Convert.ToInt32(m["currencyId"]) == 1 ? Wool : GoldWool;
            if (r.P.Get(currency) < cost)
            {
                return Reply(800);
            }
            r.P.Add(currency, -cost);
            r.P.Add(id, 1);
            bought.Add(id);
            r.P.Count("buy", 1);
            return Ok(A(Count(r.P, currency), Count(r.P, id)));
        }

        // Factory: one job at a time, taking the item's wool and fragments; done after its make time.
        JsonObject Junction(Req r)
        {
            int id = r.I("objectId");
            var item = Item(id);
            int frag = FragmentOf(item.Kind);
            if (frag == 0 || r.P.JobItem != 0 || r.P.Get(Wool) < item.Wool || r.P.Get(frag) < item.Debris)
            {
                return Reply(800);
            }
            r.P.Add(Wool, -item.Wool);
            r.P.Add(frag, -item.Debris);
            r.P.JobItem = id;
            r.P.JobStart = DateTime.Now;
            return Ok(A(Count(r.P, Wool), Count(r.P, frag)));
        }

        JsonObject JunctionState(Req r)
        {
            Player p = r.P;
            if (p.JobItem == 0)
            {
                return Reply(404);
            }
            if ((DateTime.Now - p.JobStart).TotalSeconds < Item(p.JobItem).MakeTime)
            {
                return Reply(3001, O("startTime", T(p.JobStart), "objectId", p.JobItem));
            }
            int id = p.JobItem;
            p.JobItem = 0;
            p.Add(id, 1);
            return Ok(Count(p, id));
        }

        // ---- 8. social
        JsonObject FriendJson(Player x)
        {
            JsonObject o = PastureJson(x);
            o["isOnline"] = x.Conn != null && x.Conn.IsOpen ? "1" : "0";
            o["exp"] = x.Exp;
            return o;
        }

        JsonObject MyFriends(Req r)
        {
            return Ok(A(r.P.Friends.Select(ByAccount).Where(x => x != null).Select(x => (object)FriendJson(x))));
        }

        // Not found: 104 (the client only acts on 200).
        JsonObject FindFriend(Req r)
        {
            Player x = ByName(r.S("nickName"));
            return x == null ? Reply(104) : Ok(FriendJson(x));
        }

        JsonObject ApplyFriend(Req r)
        {
            Player x = ByName(r.S("nickName"));
            if (x == null || x == r.P || r.P.Friends.Contains(x.Account))
            {
                return Reply(500);
            }
            if (!x.Requests.Contains(r.P.Account))
            {
                x.Requests.Add(r.P.Account);
            }
            Push(x, "onFriend", O("nickName", r.P.NickName, "exp", r.P.Exp));
            return Ok();
        }

        JsonObject AgreeFriend(Req r)
        {
            Player x = ByName(r.S("nickName"));
            if (x == null || !r.P.Requests.Remove(x.Account))
            {
                return Reply(800);
            }
            string agreed = r.S("agreed") == "true" ? "true" : "false";
            if (agreed == "true")
            {
                r.P.Friends.Remove(x.Account);
                r.P.Friends.Add(x.Account);
                x.Friends.Remove(r.P.Account);
                x.Friends.Add(r.P.Account);
                x.Requests.Remove(r.P.Account);
            }
            Push(x, "onAgree", O("nickName", r.P.NickName, "agreed", agreed));
            return Ok();
        }

        JsonObject DeleteFriend(Req r)
        {
            Player x = ByName(r.S("nickName"));
            if (x == null || !r.P.Friends.Remove(x.Account))
            {
                return Reply(500);
            }
            x.Friends.Remove(r.P.Account);
            Push(x, "onAgree", O("nickName", r.P.NickName, "agreed", "delete"));
            return Ok();
        }

        JsonObject Chat(Req r)
        {
            Player x = ByName(r.S("nickName"));
            if (x == null)
            {
                return Reply(500);
            }
            Push(x, "onChat", O("nickName", r.P.NickName, "msg", r.S("message"), "time", T(DateTime.Now)));
            return Ok();
        }

        // ---- 9. progress
        // Sign-in: once a day, the day turning at 06:00 (the client's refresh hour); the streak
        // restarts with a new year. The day's reward is the client's PropList (CheckoutRewards).
        static DateTime SignDay(DateTime t)
        {
            return t.AddHours(-6).Date;
        }

        JsonObject CheckoutStatus(Req r)
        {
            if (r.P.CheckoutCount == 0)
            {
                return Ok(new JsonArray());
            }
            return Ok(O("consequentCheckoutCount", r.P.CheckoutCount, "lastCheckoutTime", T(r.P.LastCheckout)));
        }

        JsonObject Checkout(Req r)
        {
            DateTime now = DateTime.Now;
            if (r.P.CheckoutCount > 0 && SignDay(r.P.LastCheckout) == SignDay(now))
            {
                return Reply(500);
            }
            r.P.CheckoutCount = r.P.CheckoutCount > 0 && r.P.LastCheckout.Year == now.Year ? r.P.CheckoutCount + 1 : 1;
            r.P.LastCheckout = now;
            if (r.P.CheckoutCount <= CheckoutRewards.Length)
            {
                r.P.Add(CheckoutRewards[r.P.CheckoutCount - 1].Id, CheckoutRewards[r.P.CheckoutCount - 1].Count);
            }
            return Ok();
        }

        int Progress(Player p, int questId)
        {
            var q = Quests.FirstOrDefault(x => x.Id == questId);
            int v;
            p.Counters.TryGetValue(q.Counter ?? "", out v);
            return Math.Min(v, q.Target);
        }

        JsonObject FinishQuest(Req r)
        {
            int id = r.I("questId");
            var q = Quests.FirstOrDefault(x => x.Id == id);
            if (q.Id == 0 || r.P.Rewarded.Contains(id) || Progress(r.P, id) < q.Target)
            {
                return Reply(500);
            }
            r.P.Rewarded.Add(id);
            r.P.Add(q.Reward, q.Count);
            return Ok(Count(r.P, q.Reward));
        }

        JsonObject Rank(Func<Player, int> value, string field)
        {
            return Ok(A(players.Where(x => value(x) > 0 || field != "count(eventId)").OrderByDescending(value).Take(50)
                .Select(x => (object)O("nickName", x.NickName, field, value(x)))));
        }

        // Level rewards: each level from 2 up, once: 200 wool per level and a normal chest.
        int NextRedeem(Req r)
        {
            int top = Math.Min(r.I("currentLevel"), Level(r.P.Exp));
            for (int lv = 2; lv <= top; lv++)
            {
                if (!r.P.Redeemed.Contains(lv))
                {
                    return lv;
                }
            }
            return 0;
        }

        JsonObject Redeem(Req r)
        {
            int lv = NextRedeem(r);
            if (lv == 0)
            {
                return Reply(500);
            }
            r.P.Redeemed.Add(lv);
            r.P.Add(Wool, 200 * lv);
            r.P.Add(1001, 1);
            JsonArray list = A(Count(r.P, Wool), Count(r.P, 1001));
            return Ok(O("receivedLevel", lv, "objectList", list.ToString()));
        }
    }
}
