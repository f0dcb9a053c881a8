// Stand-in for the game's server: plain in-memory game state (players, pastures, items, friends,
// mail, quests, market, factory), seeded from seed.json and changed by the requests. The numbers
// come from fixed rules written from what the client shows; they are not the real game's rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    public class PastureState
    {
        public int Id, Level, Durability, WallDurability;
        public double Lon, Lat;
        public int[] Buildings = { 1, 1, 1, 1, 1 };   // "1".."5": gun, wall, fence, warehouse, meadow
        public DateTime LastShear, Protection;
        public List<int> Marks = new List<int>();
        public Dictionary<int, DateTime> Buffs = new Dictionary<int, DateTime>();
    }

    public class Player
    {
        public string Account, Password, Sid, NickName;
        public int Exp, Attacks, Steals;
        public Dictionary<int, int> Items = new Dictionary<int, int>();     // objectId -> count
        public PastureState Pasture;
        public Dictionary<int, DateTime> Buffs = new Dictionary<int, DateTime>();
        public List<string> Friends = new List<string>();                   // accounts
        public List<string> Requests = new List<string>();                  // accounts that applied
        public List<JsonObject> Mails = new List<JsonObject>();             // newest first
        public int CheckoutCount;
        public DateTime LastCheckout = DateTime.MinValue;
        public Dictionary<string, int> Counters = new Dictionary<string, int>();
        public HashSet<int> Rewarded = new HashSet<int>(), Redeemed = new HashSet<int>();
        public DateTime BuyDay;
        public HashSet<int> Bought = new HashSet<int>();
        public int JobItem;
        public DateTime JobStart;
        public DateTime RescanTime = new DateTime(2000, 1, 1);
        public Dictionary<int, int> Fragments = new Dictionary<int, int>(); // map index -> objectId
        public DateTime FragTime;
        public int NextFragment = 1;
        public double GpsLon, GpsLat;
        public bool HasGps;
        public Action OnFirstGps;   // a held createNewPasture reply
        public Connection Conn;

        public int Get(int id)
        {
            int n;
            return Items.TryGetValue(id, out n) ? n : 0;
        }

        // Adds (or takes, n < 0) items; every item but wool and gold wool stops at 999.
        public void Add(int id, int n)
        {
            long v = (long)Get(id) + n;
            if (id > 2 && v > 999) v = 999;
            Items[id] = (int)Math.Max(0, Math.Min(int.MaxValue, v));
        }

        public void Count(string counter, int n)
        {
            int v;
            Counters.TryGetValue(counter, out v);
            Counters[counter] = v + n;
        }
    }

    public partial class Game
    {
        public const int Wool = 1, GoldWool = 2, RenameCard = 3001;
        public static readonly JsonObject Held = new JsonObject();   // a reply sent later, through Req.Later

        // Item table from the client's Property list: id, kind (1 steal, 2 attack, 3 buff, 4 chest,
        // 5 fragment, 6 rename card), value (wool, damage or buff minutes), make time in seconds,
        // fragments and wool to make it.
        static readonly (int Id, int Kind, int Value, int MakeTime, int Debris, int Wool)[] ItemTable =
        {
            (101, 1, 100, 30, 3, 0), (102, 1, 150, 30, 5, 0), (103, 1, 500, 30, 8, 100),
            (104, 1, 1000, 60, 15, 150), (105, 1, 1800, 60, 20, 200), (106, 1, 1500, 60, 25, 300),
            (107, 1, 5000, 120, 50, 800),
            (201, 2, 50, 30, 5, 200), (202, 2, 150, 30, 10, 400), (203, 2, 300, 60, 20, 800),
            (204, 2, 750, 60, 45, 1200), (205, 2, 1500, 120, 80, 2000),
            (301, 3, 8 * 60, 300, 50, 2000), (302, 3, 8 * 60, 300, 50, 2000), (303, 3, 15, 300, 75, 4500),
            (307, 3, 12 * 60, 300, 40, 1500), (309, 3, 15, 300, 75, 4500),
            (1001, 4, 0, 0, 0, 0), (1002, 4, 0, 0, 0, 0), (1003, 4, 0, 0, 0, 0),
            (2001, 5, 0, 0, 0, 0), (2002, 5, 0, 0, 0, 0), (2003, 5, 0, 0, 0, 0), (3001, 6, 0, 0, 0, 0),
        };
        static readonly int[] PastureBuffIds = { 301, 307, 309 }, UserBuffIds = { 302, 303 };

        // Chest contents: objectId, count pairs (fixed, no chance).
        static readonly Dictionary<int, int[]> Chests = new Dictionary<int, int[]>
        {
            { 1001, new[] { 101, 2, 102, 1, 201, 2, 2001, 3 } },
            { 1002, new[] { 103, 2, 104, 1, 202, 2, 203, 1, 2002, 5 } },
            { 1003, new[] { 105, 1, 107, 1, 204, 1, 205, 1, 3001, 1, 2003, 5 } },
        };

        // Quests from the client's Task list: id, counter, target, reward objectId, reward count.
        static readonly (int Id, string Counter, int Target, int Reward, int Count)[] Quests =
        {
            (1, "steal", 5, 1, 1500), (2, "attack", 3, 1, 1500), (3, "decompose", 3, 2002, 10),
            (4, "buy", 3, 1, 1500), (5, "chest", 1, 2001, 10), (6, "steal", 15, 1002, 1),
            (7, "damage", 2500, 2003, 10), (8, "shear", 3000, 1, 5000), (9, "damage", 5000, 1003, 1),
            (10, "stealWool", 25000, 1003, 1), (11, "feed", 1, 1, 1500), (12, "feed", 3, 1002, 1),
        };

        // Sign-in rewards from the client's PropList, days 1 to 7: objectId, count.
        static readonly (int Id, int Count)[] CheckoutRewards =
        {
            (1, 500), (101, 2), (201, 2), (1, 1000), (1001, 1), (301, 1), (1002, 1),
        };

        static readonly string[] RandomNames =
        {
            "快乐小羊", "草原牧者", "云朵羊倌", "剪毛达人", "羊毛大亨", "月光牧场", "青草骑士", "咩咩队长",
        };

        readonly object sync = new object();
        readonly List<Player> players = new List<Player>();
        readonly Dictionary<string, Player> tokens = new Dictionary<string, Player>();
        readonly Dictionary<Connection, Player> online = new Dictionary<Connection, Player>();
        readonly JsonArray market = new JsonArray();
        readonly Dictionary<int, int> fragmentTemplate = new Dictionary<int, int>();
        readonly Random random = new Random();
        int nextPastureId = 1;

        public Game(string seedPath)
        {
            JsonObject seed = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(File.ReadAllText(seedPath));
            foreach (object m in Arr(seed, "market"))
            {
                market.Add(m);
            }
            foreach (KeyValuePair<string, object> kv in Obj(seed, "fragments"))
            {
                fragmentTemplate[int.Parse(kv.Key)] = Convert.ToInt32(kv.Value);
            }
            foreach (JsonObject o in Arr(seed, "players"))
            {
                players.Add(LoadPlayer(o));
            }
            nextPastureId = players.Where(x => x.Pasture != null).Select(x => x.Pasture.Id).DefaultIfEmpty(0).Max() + 1;
            InitRoutes();
        }

        Player LoadPlayer(JsonObject o)
        {
            Player p = NewPlayer(Str(o, "account"), Str(o, "sid"), false);
            p.Password = Str(o, "password");
            p.NickName = Str(o, "nickName") ?? p.Account;
            p.Exp = Int(o, "exp");
            p.Attacks = Int(o, "attacks");
            p.Steals = Int(o, "steals");
            p.JobItem = Int(o, "jobItem");   // a factory job started long ago: done
            foreach (KeyValuePair<string, object> kv in Obj(o, "items"))
            {
                p.Items[int.Parse(kv.Key)] = Convert.ToInt32(kv.Value);
            }
            foreach (KeyValuePair<string, object> kv in Obj(o, "buffs"))
            {
                p.Buffs[int.Parse(kv.Key)] = Date(kv.Value);
            }
            p.Friends.AddRange(Arr(o, "friends").Select(x => x.ToString()));
            p.Requests.AddRange(Arr(o, "requests").Select(x => x.ToString()));
            p.Mails.AddRange(Arr(o, "mails").Cast<JsonObject>());
            p.CheckoutCount = Int(o, "checkoutCount");
            if (p.CheckoutCount > 0)
            {
                p.LastCheckout = Date(Str(o, "lastCheckoutTime"));
            }
            foreach (KeyValuePair<string, object> kv in Obj(o, "counters"))
            {
                p.Counters[kv.Key] = Convert.ToInt32(kv.Value);
            }
            p.Rewarded.UnionWith(Arr(o, "rewarded").Select(x => Convert.ToInt32(x)));
            JsonObject q;
            if (o.ContainsKey("pasture") && (q = o["pasture"] as JsonObject) != null)
            {
                PastureState s = new PastureState
                {
                    Id = Int(q, "id"), Level = Int(q, "level"), Lon = Num(q, "longitude"), Lat = Num(q, "latitude"),
                    Durability = Int(q, "durability"), WallDurability = Int(q, "wallDurability"),
                    LastShear = Date(Str(q, "lastShearTime")), Protection = Date(Str(q, "protectionTime")),
                };
                foreach (KeyValuePair<string, object> kv in Obj(q, "buildings"))
                {
                    s.Buildings[int.Parse(kv.Key) - 1] = Convert.ToInt32(kv.Value);
                }
                foreach (KeyValuePair<string, object> kv in Obj(q, "buffs"))
                {
                    s.Buffs[int.Parse(kv.Key)] = Date(kv.Value);
                }
                s.Marks.AddRange(Arr(q, "marks").Select(x => Convert.ToInt32(x)));
                p.Pasture = s;
            }
            return p;
        }

        // A new player: the seed fills in the rest; a UC newcomer gets wool, starter items and no
        // pasture (the client then sends CREATE_NEW_PASTURE).
        Player NewPlayer(string account, string sid, bool starter)
        {
            Player p = new Player { Account = account, Sid = sid ?? "", NickName = account, FragTime = DateTime.Now };
            foreach (KeyValuePair<int, int> kv in fragmentTemplate)
            {
                p.Fragments[kv.Key] = kv.Value;
                p.NextFragment = Math.Max(p.NextFragment, kv.Key + 1);
            }
            if (starter)
            {
                p.Items[Wool] = 1000;
                p.Items[101] = 3;
                p.Items[201] = 3;
                p.Items[1001] = 1;
            }
            return p;
        }

        public JsonObject Handle(Connection conn, string route, JsonObject body, Action<JsonObject> later)
        {
            lock (sync)
            {
                Func<Req, JsonObject> handler;
                if (route == null || !routes.TryGetValue(route, out handler))
                {
                    return Reply(500);
                }
                Player p = null;
                if (conn != null)
                {
                    online.TryGetValue(conn, out p);
                }
                if (p == null && !open.Contains(route))
                {
                    return Reply(700);
                }
                try
                {
                    return handler(new Req { Conn = conn, P = p, Body = body ?? new JsonObject(), Later = later });
                }
                catch (Exception)
                {
                    return Reply(500);
                }
            }
        }

        public void Closed(Connection conn)
        {
            lock (sync)
            {
                Unbind(conn);
            }
        }

        void Bind(Connection conn, Player p)
        {
            Unbind(conn);
            online[conn] = p;
            conn.Who = p.Account;
            p.Conn = conn;
        }

        void Unbind(Connection conn)
        {
            Player p;
            if (conn != null && online.TryGetValue(conn, out p))
            {
                online.Remove(conn);
                if (p.Conn == conn)
                {
                    p.Conn = null;
                }
            }
        }

        static void Push(Player to, string route, JsonObject body)
        {
            Connection c = to.Conn;
            if (c != null && c.IsOpen)
            {
                c.Push(route, body);
            }
        }

        // ---- request arguments (all arrive as strings)
        class Req
        {
            public Connection Conn;
            public Player P;
            public JsonObject Body;
            public Action<JsonObject> Later;

            public string S(string k)
            {
                object v;
                return Body.TryGetValue(k, out v) && v != null ? v.ToString().Trim() : "";
            }

            public int I(string k)
            {
                double d = D(k);
                return double.IsNaN(d) || d < int.MinValue || d > int.MaxValue ? -1 : (int)d;
            }

            // Floats come from float.ToString() in the client's culture: a decimal comma is read too.
            public double D(string k)
            {
                double d;
                return double.TryParse(S(k).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
            }
        }

        // ---- replies
        static JsonObject Reply(int code, object result = null)
        {
            JsonObject o = new JsonObject();
            o["code"] = code;
            if (result != null)
            {
                o["result"] = result;
            }
            return o;
        }

        static JsonObject Ok(object result = null)
        {
            return Reply(200, result);
        }

        static JsonObject O(params object[] kv)
        {
            JsonObject o = new JsonObject();
            for (int i = 0; i + 1 < kv.Length; i += 2)
            {
                o[(string)kv[i]] = kv[i + 1];
            }
            return o;
        }

        static JsonArray A(IEnumerable<object> items)
        {
            JsonArray a = new JsonArray();
            a.AddRange(items);
            return a;
        }

        static JsonArray A(params object[] items)
        {
            return A((IEnumerable<object>)items);
        }

        static JsonObject Count(Player p, int id)
        {
            return O("objectId", id, "count", p.Get(id));
        }

        // Dates the client reads with DateTime.Parse: local time.
        static string T(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        static JsonObject Buildings(PastureState q)
        {
            JsonObject o = new JsonObject();
            for (int i = 0; i < 5; i++)
            {
                o[(i + 1).ToString()] = q.Buildings[i];
            }
            return o;
        }

        // The pasture as every map, info and friend reply reads it.
        static JsonObject PastureJson(Player owner)
        {
            PastureState q = owner.Pasture;
            if (q == null)
            {
                return O("id", 0, "nickName", owner.NickName, "level", 1, "longitude", 0.0, "latitude", 0.0,
                    "durability", 0, "wallDurability", 0, "buildings", null, "lastShearTime", T(DateTime.Now),
                    "protectionTime", T(new DateTime(2000, 1, 1)), "nearbyPasture", "[]");
            }
            return O("id", q.Id, "nickName", owner.NickName, "level", q.Level, "longitude", q.Lon, "latitude", q.Lat,
                "durability", q.Durability, "wallDurability", q.WallDurability, "buildings", Buildings(q),
                "lastShearTime", T(q.LastShear), "protectionTime", T(q.Protection),
                "nearbyPasture", "[" + string.Join(",", q.Marks) + "]");
        }

        // ---- client formulas (Constant.cs)
        static int PastureMax(int lv)
        {
            return new[] { 500, 500, 1000, 2500, 5000, 10000 }[Math.Clamp(lv, 0, 5)];
        }

        static int WallMax(int lv)
        {
            return new[] { 0, 100, 250, 500, 1000, 2500 }[Math.Clamp(lv, 0, 5)];
        }

        static int UpBuildingCost(int lv)
        {
            return lv >= 1 && lv <= 4 ? new[] { 50000, 150000, 350000, 800000 }[lv - 1] : 0;
        }

        static int UpPastureCost(int lv)
        {
            return lv >= 1 && lv <= 4 ? new[] { 100000, 250000, 500000, 1250000 }[lv - 1] : 0;
        }

        // DamageState: 1 intact, 2 partly damaged (below 70 %), 3 destroyed.
        static int DamageState(PastureState q)
        {
            float r = q.Durability * 1.0f / PastureMax(q.Level);
            return r <= 0 ? 3 : r < 0.7f ? 2 : 1;
        }

        static int WoolProfit(int lv, int damage)
        {
            return (int)(Math.Pow(2.0, lv) * 100.0 / 2.0 * (3 - damage) * 0.5);
        }

        static int Level(int exp)
        {
            int n = 1;
            while (n <= 40)
            {
                int need = (int)Math.Floor(1000 * MathF.Pow(2, n / 10f));
                if (exp < need)
                {
                    return n;
                }
                exp -= need;
                n++;
            }
            return n;
        }

        // ---- lookups
        Player ByAccount(string a)
        {
            return players.FirstOrDefault(x => x.Account == a);
        }

        Player ByName(string n)
        {
            return players.FirstOrDefault(x => x.NickName == n);
        }

        Player ByPasture(int id)
        {
            return players.FirstOrDefault(x => x.Pasture != null && x.Pasture.Id == id);
        }

        bool NameTaken(string name, Player self)
        {
            return players.Any(x => x != self && (x.NickName == name || x.Account == name));
        }

        static bool Active(Dictionary<int, DateTime> buffs, int id)
        {
            DateTime t;
            return buffs.TryGetValue(id, out t) && t > DateTime.Now;
        }

        static bool Shielded(PastureState q)
        {
            return q.Protection > DateTime.Now || Active(q.Buffs, 301);
        }

        static (int Id, int Kind, int Value, int MakeTime, int Debris, int Wool) Item(int id)
        {
            return ItemTable.FirstOrDefault(x => x.Id == id);
        }

        // The fragment that makes (and comes from) an item of a kind: steal 2001, attack 2002, buff 2003.
        static int FragmentOf(int kind)
        {
            return kind >= 1 && kind <= 3 ? 2000 + kind : 0;
        }

        // ---- seed readers
        static IEnumerable<object> Arr(JsonObject o, string k)
        {
            object v;
            return o.TryGetValue(k, out v) && v is JsonArray ? (JsonArray)v : new JsonArray();
        }

        static JsonObject Obj(JsonObject o, string k)
        {
            object v;
            return o.TryGetValue(k, out v) && v is JsonObject ? (JsonObject)v : new JsonObject();
        }

        static string Str(JsonObject o, string k)
        {
            object v;
            return o.TryGetValue(k, out v) && v != null ? v.ToString() : null;
        }

        static int Int(JsonObject o, string k)
        {
            object v;
            return o.TryGetValue(k, out v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
        }

        static double Num(JsonObject o, string k)
        {
            object v;
            return o.TryGetValue(k, out v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
        }

        static DateTime Date(object v)
        {
            DateTime t;
            return v != null && DateTime.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : new DateTime(2000, 1, 1);
        }
    }
}
