// Stand-in for the game's backend web servers: the .php paths of PhpFileList (sign-in record, score and
// duel posts, four leaderboards, startup player data with pending rewards), data kept in memory; daily
// lists reset at 07:00 UTC, weekly ones on Sunday at 07:00 UTC.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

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
