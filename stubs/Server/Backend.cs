// Stand-in for the game's backend web servers: the .php paths of PhpFileList (sign-in record, score and
// duel posts, four leaderboards, startup player data with pending rewards), data kept in memory; daily
// lists reset at 07:00 UTC, weekly ones on Sunday at 07:00 UTC. The room relay forwards property changes
// sent with webForward: the players' mu, sigma and isTeam1, then the room's final team1Score and
// team2Score, on which both players are rated by TrueSkill (stubs/Client/Moserware.Skills.cs).
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Moserware.Skills;
using Moserware.Skills.TrueSkill;

public class Backend
{
    public class Player
    {
        public string Id, Name, Multiplier = "0", Items = "", DailyReward, WeeklyReward;
        public double Mu = 25, Sigma = 8.333;
        public int DailyScore, BestScore, DuelWeek;
        public DateTime DailyDate;
        public int Rating => (int)(1000 + 40 * (Mu - 3 * Sigma));
    }

    public readonly Dictionary<string, Player> Players = new();
    readonly Dictionary<string, Dictionary<string, JsonObject>> forwarded = new(); // room -> player -> properties
    readonly string duelIp;
    HttpListener listener;

    public Backend(string duelIp) { this.duelIp = duelIp; }

    // Days start at 07:00 UTC; weeks on Sunday at 07:00 UTC, 17 hours before an ISO week's Monday.
    static DateTime Day(DateTime d) => d.AddHours(-7).Date;
    static int Week(DateTime d)
    {
        DateTime w = d.AddHours(17);
        return ISOWeek.GetYear(w) * 100 + ISOWeek.GetWeekOfYear(w);
    }
    static string S(double v) => v.ToString(CultureInfo.InvariantCulture);

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                var (status, body) = Handle(ctx.Request.Url.AbsolutePath, ctx.Request.QueryString);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener?.Close();

    public void Reward(string player, bool daily, string reward)
    {
        lock (Players)
        {
            Player p = Get(player);
            if (daily) p.DailyReward = reward; else p.WeeklyReward = reward;
        }
        Console.WriteLine($"reward for {player}: {(daily ? "daily" : "weekly")} {reward} (handed out on its next getPlayerData)");
    }

    /// <summary>Property changes forwarded by the relay from a room: a player's (user) or the room's (user null).
    /// Values come as the rooms stand-in encodes them: their type's letter, then the value.</summary>
    public void Forward(string room, string user, JsonObject props)
    {
        lock (Players)
        {
            if (!forwarded.TryGetValue(room, out var players)) forwarded[room] = players = new();
            if (user != null)
            {
                if (!players.TryGetValue(user, out JsonObject into)) players[user] = into = new();
                foreach (var p in props) into[p.Key] = p.Value?.DeepClone();
                return;
            }
            if (!props.ContainsKey("team1Score") || !props.ContainsKey("team2Score")) return;
            forwarded.Remove(room);
            double Value(JsonNode v) => double.Parse(((string)v).Substring(1), CultureInfo.InvariantCulture);
            double team1 = Value(props["team1Score"]), team2 = Value(props["team2Score"]);
            var rated = players.OrderBy(p => (string)p.Value["isTeam1"] != "b1").Select(p => (id: p.Key, skills: new Moserware.Skills.Player(p.Key, 0, new Rating(Value(p.Value["mu"]), Value(p.Value["sigma"]))))).ToList();
            if (team1 == 0 && team2 == 0 || rated.Count != 2) return;
            var ratings = new TwoTeamTrueSkillCalculator().CalculateNewRatings(GameInfo.DefaultGameInfo,
                Teams.Concat(new Team(rated[0].skills), new Team(rated[1].skills)), team1 >= team2 ? 1 : 2, team2 >= team1 ? 1 : 2);
            foreach (var (id, skills) in rated)
            {
                Player p = Get(id);
                (p.Mu, p.Sigma) = (ratings[skills].Mean, ratings[skills].StandardDeviation);
                Console.WriteLine($"rated {id} in {room} ({team1}:{team2}): mu {S(p.Mu)}, sigma {S(p.Sigma)}, rating {p.Rating}");
            }
        }
    }

    Player Get(string id)
    {
        id ??= "";
        if (!Players.TryGetValue(id, out Player p)) Players[id] = p = new Player { Id = id };
        return p;
    }

    public (int status, string body) Handle(string path, NameValueCollection q)
    {
        string name = path.TrimStart('/');
        Console.WriteLine($"{name} {q["playerId"] ?? q["user"]}");
        DateTime now = DateTime.UtcNow;
        lock (Players)
        {
            switch (name)
            {
                case "authentication.php":
                {
                    Player p = Get(q["user"]);
                    p.Name = string.IsNullOrEmpty(q["username"]) ? p.Name ?? p.Id : q["username"];
                    return (200, JsonSerializer.Serialize(new { name = p.Name, mu = S(p.Mu), sigma = S(p.Sigma) }));
                }
                case "dailyScorePost.php":
                {
                    Player p = Get(q["playerId"]);
                    int score = int.TryParse(q["score"], out int s) ? s : 0;
                    if (p.DailyDate != Day(now)) { p.DailyDate = Day(now); p.DailyScore = 0; }
                    p.DailyScore = Math.Max(p.DailyScore, score);
                    p.BestScore = Math.Max(p.BestScore, score);
                    p.Multiplier = q["multiplier"] ?? p.Multiplier;
                    p.Items = q["itemsList"] ?? p.Items;
                    return (200, "ok");
                }
                case "duelWin.php":
                {
                    Player p = Get(q["playerId"]);
                    p.DuelWeek = Week(now);
                    p.Multiplier = q["multiplier"] ?? p.Multiplier;
                    p.Items = q["itemsList"] ?? p.Items;
                    return (200, "ok");
                }
                case "getDailyLeaderboardData.php":
                    return List(Players.Values.Where(p => p.DailyDate == Day(now) && p.DailyScore > 0).OrderByDescending(p => p.DailyScore), true, now);
                case "getOverallNormalLeaderboardData.php":
                    return List(Players.Values.Where(p => p.BestScore > 0).OrderByDescending(p => p.BestScore), false, now);
                case "getWeeklyLeaderboardData.php":
                    return List(Players.Values.Where(p => p.DuelWeek == Week(now)).OrderByDescending(p => p.Rating), false, now);
                case "getOverallDuelLeaderboardData.php":
                    return List(Players.Values.Where(p => p.Name != null).OrderByDescending(p => p.Rating), false, now);
                case "getPlayerData.php":
                {
                    Player p = Players.GetValueOrDefault(q["playerId"] ?? "") ?? new Player();
                    string body = JsonSerializer.Serialize(new
                    {
                        dailyHighScore = p.DailyDate == Day(now) ? p.DailyScore : 0,
                        dailyReward = p.DailyReward, weeklyReward = p.WeeklyReward,
                        rating = p.Rating, duelIp
                    });
                    p.DailyReward = p.WeeklyReward = null;
                    return (200, body);
                }
                default:
                    return (404, "not found");
            }
        }
    }

    (int, string) List(IEnumerable<Player> ordered, bool daily, DateTime now)
    {
        List<Player> all = ordered.ToList();
        int week = Week(now);
        return (200, JsonSerializer.Serialize(all.Take(99).Select((p, i) => new
        {
            playerId = p.Id, playerName = p.Name ?? p.Id, rating = p.Rating.ToString(),
            dailyHighScore = (daily ? p.DailyScore : p.BestScore).ToString(),
            itemsList = p.Items, multiplier = p.Multiplier,
            ranking = i + 1, totalCount = all.Count, playedDuelThisWeek = p.DuelWeek == week ? 1 : 0
        })));
    }
}
