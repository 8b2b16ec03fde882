// Stand-in for the game's own HTTP server (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        sealed class Unit
        {
            public string Id, Type;
            public int Rank = 1, Level = 1, Experience, Deck = -1;
            public JsonObject ToJson() => new JsonObject { ["_id"] = Id, ["unit_type"] = Type, ["rank"] = Rank, ["level"] = Level, ["experience"] = Experience, ["battle_deck_position"] = Deck };
        }

        sealed class Player
        {
            public string Id, Device, Token, Name = "";
            public int Score, Xp, CampaignProgress, Gold = 1000, SilverKeys = 3, GoldenKeys = 1, Sessions, Stack = 1;
            public bool TutorialCompleted;
            public DateTime Created = DateTime.UtcNow, ChestTime = DateTime.UtcNow;
            public List<Unit> Units = new List<Unit>();
        }

        record Stat(int FuseXp, int FuseCost, int XpRequired);

        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly Dictionary<string, string> _files = new Dictionary<string, string>();
        readonly Dictionary<(string, int, int), Stat> _stats = new Dictionary<(string, int, int), Stat>();
        readonly List<string> _types = new List<string>();
        readonly Dictionary<int, int> _rankCost = new Dictionary<int, int>();
        readonly Dictionary<string, JsonObject> _chests = new Dictionary<string, JsonObject>();
        readonly List<Player> _players = new List<Player>();
        readonly Random _random = new Random(7);
        TimeSpan _chestInterval = TimeSpan.FromHours(2);
        int _chestMax, _nextId;

        public string Url { get; }

        public static Server Start(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                var server = new Server(port != 0 ? port : FreePort());
                try { server._listener.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { continue; }
                Task.Run(server.Loop);
                return server;
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        Server(int port)
        {
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            string dir = Path.Combine(AppContext.BaseDirectory, "data");
            if (!Directory.Exists(dir)) dir = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data");
            foreach (var name in new[] { "gameconfig", "rank", "campaign", "bot", "chest", "unitstats", "weapons" })
                _files[name] = File.ReadAllText(Path.Combine(dir, name + ".json"));

            foreach (JsonObject unit in JsonNode.Parse(_files["unitstats"]).AsArray())
            {
                string type = (string)unit["unit_type"];
                if (!_types.Contains(type)) _types.Add(type);
                var prev = AddStat(type, unit, new Stat(0, 0, 1000));
                if (unit["level_stats"] is JsonArray levels)
                    foreach (JsonObject level in levels) prev = AddStat(type, level, prev);
            }
            foreach (JsonObject entry in JsonNode.Parse(_files["gameconfig"]).AsArray())
            {
                string key = (string)entry["key"];
                if (key == "RANK_COST")
                    foreach (JsonObject c in entry["value"].AsArray()) _rankCost[Int(c["to"])] = Int(c["cost"]);
                else if (key == "FREE_CHEST_STACK")
                {
                    int d = Int(entry["value"]["duration"], 2);
                    string ts = (string)entry["value"]["ts"] ?? "hours";
                    _chestInterval = ts == "hours" ? TimeSpan.FromHours(d) : ts == "minutes" ? TimeSpan.FromMinutes(d) : TimeSpan.FromDays(d);
                    _chestMax = Int(entry["value"]["chest"]);
                }
            }
            foreach (JsonObject chest in JsonNode.Parse(_files["chest"]).AsArray())
                _chests[(string)chest["chest_id"]] = chest;
        }

        Stat AddStat(string type, JsonObject o, Stat prev)
        {
            var s = new Stat(Int(o["fuse_xp"], prev.FuseXp), Int(o["fuse_cost"], prev.FuseCost), Int(o["xp_required"], prev.XpRequired));
            int rank = Int(o["rank"], -1), level = Int(o["level"], -1);
            if (rank > 0 && level > 0) _stats.TryAdd((type, rank, level), s);
            return s;
        }

        Stat GetStat(Unit u)
        {
            if (_stats.TryGetValue((u.Type, u.Rank, u.Level), out var s)) return s;
            var lower = _stats.Keys.Where(k => k.Item1 == u.Type && k.Item2 <= u.Rank && k.Item3 <= u.Level).OrderBy(k => k.Item2).ThenBy(k => k.Item3).ToList();
            return lower.Count > 0 ? _stats[lower[^1]] : new Stat(0, 0, 1000);
        }

        bool HasStat(string type, int rank, int level) => _stats.ContainsKey((type, rank, level));

        public void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        public void Dispose() => Stop();

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        async Task Handle(HttpListenerContext ctx)
        {
            int status;
            string text;
            try
            {
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync();
                lock (_lock) (status, text) = Route(ctx.Request, body);
            }
            catch (Exception e)
            {
                (status, text) = (500, Msg(e.Message));
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        (int, string) Route(HttpListenerRequest req, string body)
        {
            string[] seg = req.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string device = req.Headers["x-dev"];
            if (seg.Length == 1 && _files.ContainsKey(seg[0]) && seg[0] != "weapons") return (200, _files[seg[0]]);
            if (seg is ["weapon"]) return (200, _files["weapons"]);
            if (seg is ["player"])
            {
                if (string.IsNullOrEmpty(device)) return (400, Msg("x-dev header missing"));
                var np = _players.Find(x => x.Device == device) ?? NewPlayer(device);
                np.Sessions++;
                return (200, PlayerJson(np).ToJsonString());
            }

            string pid = seg.Length switch
            {
                2 when seg[0] is "player_unit" or "update_units_to_deck" or "toplist" => seg[1],
                3 when seg[0] is "player" or "player_unit" => seg[2],
                4 when seg[0] == "chest" && seg[1] == "open" => seg[2],
                _ => null
            };
            if (pid == null) return (404, Msg("No such route"));
            var p = _players.Find(x => x.Id == pid) ?? (string.IsNullOrEmpty(device) ? null : _players.Find(x => x.Device == device));
            if (p == null) return (404, Msg("No such player"));

            return seg switch
            {
                ["player", "update", _] => Update(p, ReadBody(req, body)),
                ["player", "renew_token", _] => (200, new JsonObject { ["token"] = p.Token = NewToken() }.ToJsonString()),
                ["player_unit", _] => (200, UnitsJson(p).ToJsonString()),
                ["update_units_to_deck", _] => Deck(p, ReadBody(req, body)),
                ["player_unit", "levelup", _] => LevelUp(p, ReadBody(req, body)),
                ["player_unit", "rankup", _] => RankUp(p, ReadBody(req, body)),
                ["chest", "open", _, var chestId] => OpenChest(p, chestId),
                ["toplist", _] => (200, Toplist(p).ToJsonString()),
                _ => (404, Msg("No such route"))
            };
        }

        Player NewPlayer(string device)
        {
            var p = new Player { Id = "p" + (_players.Count + 1), Device = device, Token = NewToken() };
            string[] start = { "LIGHT_INFANTRY", "HEAVY_INFANTRY", "MORTAR", "LIGHT_INFANTRY", "LIGHT_INFANTRY", "BAZOOKA" };
            for (int i = 0; i < start.Length; i++)
                p.Units.Add(new Unit { Id = "u" + ++_nextId, Type = start[i], Deck = i < 3 ? i : -1 });
            _players.Add(p);
            return p;
        }

        static string NewToken() => Guid.NewGuid().ToString("N");

        static string Msg(string m) => new JsonObject { ["msg"] = m }.ToJsonString();

        static JsonArray UnitsJson(Player p) => new JsonArray(p.Units.Select(u => (JsonNode)u.ToJson()).ToArray());

        JsonObject PlayerJson(Player p) => new JsonObject
        {
            ["playerId"] = p.Id, ["token"] = p.Token, ["name"] = p.Name, ["score"] = p.Score, ["xp"] = p.Xp,
            ["campaign_progress"] = p.CampaignProgress, ["gold"] = p.Gold, ["silver_keys"] = p.SilverKeys, ["golden_keys"] = p.GoldenKeys,
            ["tutorial_completed"] = p.TutorialCompleted, ["days"] = (DateTime.UtcNow.Date - p.Created.Date).Days, ["sessions"] = p.Sessions,
            ["free_chest"] = new JsonObject { ["timestamp"] = new DateTimeOffset(p.ChestTime).ToUnixTimeSeconds().ToString() },
            ["stack"] = p.Stack
        };

        (int, string) Update(Player p, JsonObject body)
        {
            var b = body["bundle"] as JsonObject;
            if (b["name"] != null) p.Name = b["name"].ToString();
            p.Score = Int(b["score"], p.Score);
            p.Xp = Int(b["xp"], p.Xp);
            p.Gold = Int(b["gold"], p.Gold);
            p.SilverKeys = Int(b["silver_keys"], p.SilverKeys);
            p.GoldenKeys = Int(b["golden_keys"], p.GoldenKeys);
            p.CampaignProgress = Int(b["campaign_progress"], p.CampaignProgress);
            if (b["tutorial_completed"] is JsonValue t) p.TutorialCompleted = t.TryGetValue(out bool v) ? v : t.ToString() is "true" or "1";
            return (200, PlayerJson(p).ToJsonString());
        }

        (int, string) Deck(Player p, JsonObject body)
        {
            int position = Int(body["position"], -1);
            var remove = p.Units.Find(u => u.Id == body["unit_to_remove_id"]?.ToString());
            var add = p.Units.Find(u => u.Id == body["unit_to_add_id"]?.ToString());
            if (remove != null) remove.Deck = -1;
            if (add != null && position >= 0)
            {
                foreach (var u in p.Units) if (u.Deck == position) u.Deck = -1;
                add.Deck = position;
            }
            return (200, UnitsJson(p).ToJsonString());
        }

        (int, string) LevelUp(Player p, JsonObject body)
        {
            var target = p.Units.Find(u => u.Id == body["enhance"]?.ToString());
            if (target == null) return (200, Msg("Unit to enhance does not belong to the player"));
            var ids = body["destroy"] is JsonArray a ? a.Select(n => n?.ToString()).ToList() : new List<string>();
            if (ids.Count == 0) return (200, Msg("No units to fuse"));
            var fused = new List<Unit>();
            foreach (var id in ids.Distinct())
            {
                var u = p.Units.Find(x => x.Id == id);
                if (u == null || u == target) return (200, Msg(u == null ? "Unit " + id + " does not belong to the player" : "A unit cannot be fused into itself"));
                if (u.Deck != -1) return (200, Msg("Unit " + id + " is in the battle deck"));
                fused.Add(u);
            }
            int cost = fused.Sum(u => GetStat(u).FuseCost);
            if (p.Gold < cost) return (200, Msg("Not enough gold"));
            p.Gold -= cost;
            p.Units.RemoveAll(fused.Contains);
            target.Experience += fused.Sum(u => GetStat(u).FuseXp);
            while (HasStat(target.Type, target.Rank, target.Level + 1) && target.Experience >= GetStat(target).XpRequired)
                target.Level++;
            return (200, new JsonObject { ["gold"] = p.Gold, ["units"] = UnitsJson(p) }.ToJsonString());
        }

        (int, string) RankUp(Player p, JsonObject body)
        {
            var u = p.Units.Find(x => x.Id == body["unit"]?.ToString());
            if (u == null) return (200, Msg("Unit does not belong to the player"));
            if (HasStat(u.Type, u.Rank, u.Level + 1)) return (200, Msg("Unit is not at its top level"));
            if (!HasStat(u.Type, u.Rank + 1, 1)) return (200, Msg("Unit is at its top rank"));
            int cost = _rankCost.GetValueOrDefault(u.Rank + 1);
            if (p.Gold < cost) return (200, Msg("Not enough gold"));
            p.Gold -= cost;
            u.Rank++;
            u.Level = 1;
            u.Experience = 0;
            return (200, u.ToJson().ToJsonString());
        }

        (int, string) OpenChest(Player p, string chestId)
        {
            if (!_chests.TryGetValue(chestId, out var chest)) return (200, Msg("No such chest"));
            int cost = Int(chest["cost"]);
            switch ((string)chest["currency"])
            {
                case "GOLD":
                    if (p.Gold < cost) return (200, Msg("Not enough gold"));
                    p.Gold -= cost;
                    break;
                case "SILVER_KEYS":
                    if (p.SilverKeys < cost) return (200, Msg("Not enough silver keys"));
                    p.SilverKeys -= cost;
                    break;
                case "GOLDEN_KEYS":
                    if (p.GoldenKeys < cost) return (200, Msg("Not enough golden keys"));
                    p.GoldenKeys -= cost;
                    break;
                case "FREE":
                    int due = _chestInterval > TimeSpan.Zero ? (int)((DateTime.UtcNow - p.ChestTime) / _chestInterval) : 0;
                    int free = Math.Min(_chestMax, p.Stack + due);
                    if (free < 1) return (200, Msg("No free chest available"));
                    p.Stack = free - 1;
                    p.ChestTime = DateTime.UtcNow;
                    break;
                default:
                    return (200, Msg("Chest cannot be opened"));
            }
            var unit = new Unit { Id = "u" + ++_nextId, Type = _types[_random.Next(_types.Count)], Rank = Int(chest["reward_rank"], 1) };
            p.Units.Add(unit);
            var range = chest["reward_gold"] as JsonArray;
            int gold = range == null ? 0 : _random.Next(Int(range[0]), Int(range[1]) + 1);
            int keys = Int(chest["reward_golden_keys"]);
            p.Gold += gold;
            p.GoldenKeys += keys;
            return (200, new JsonObject
            {
                ["unit"] = unit.Type, ["rank"] = unit.Rank, ["gold"] = gold, ["golden_keys"] = keys,
                ["gold_balance"] = p.Gold, ["silver_key_balance"] = p.SilverKeys, ["gold_key_balance"] = p.GoldenKeys,
                ["all_units"] = UnitsJson(p)
            }.ToJsonString());
        }

        JsonObject Toplist(Player p)
        {
            var order = _players.OrderByDescending(x => x.Score).ThenByDescending(x => x.Xp).ToList();
            // A fixed number of entries, an empty one where no player stands, so each row keeps its index.
            JsonNode Entry(int i) => i < 0 || i >= order.Count ? new JsonObject()
                : new JsonObject { ["id"] = order[i].Id, ["position"] = i + 1, ["name"] = order[i].Name, ["score"] = order[i].Score, ["xp"] = order[i].Xp };
            int at = order.IndexOf(p);
            return new JsonObject
            {
                ["toplist"] = new JsonArray(Enumerable.Range(0, 10).Select(Entry).ToArray()),
                ["position"] = new JsonArray(Enumerable.Range(at - 2, 5).Select(Entry).ToArray())
            };
        }

        static int Int(JsonNode n, int def = 0)
        {
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out double d)) return (int)d;
                if (double.TryParse(v.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return (int)d;
            }
            return def;
        }

        static JsonObject ReadBody(HttpListenerRequest req, string body)
        {
            var o = new JsonObject();
            if (body.TrimStart().StartsWith('{'))
            {
                try { if (JsonNode.Parse(body) is JsonObject j) return j; }
                catch (Exception) { }
            }
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) o[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return o;
        }
    }
}
