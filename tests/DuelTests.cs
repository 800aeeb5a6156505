using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using Moserware.Skills;
using Moserware.Skills.TrueSkill;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DuelTests
{
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // A relay on a free port that the rooms stand-in of this process talks to.
    static (Relay, int) StartRelay()
    {
        int port = FreePort();
        var relay = new Relay(new Backend("127.0.0.1"));
        relay.Start(port);
        Environment.SetEnvironmentVariable("GAME_RELAY_PORT", port.ToString());
        return (relay, port);
    }

    // Signs the rooms stand-in of this process in as that user and joins (first, so as master) that room.
    static void JoinRoom(string user, string room)
    {
        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.AddAuthParameter("user", user);
        PhotonNetwork.ConnectUsingSettings("1.0");
        Until(() => PhotonNetwork.connected);
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "isTeam1", true }, { "isReady", false } });
        PhotonNetwork.JoinOrCreateRoom(room, new RoomOptions { maxPlayers = 2 }, TypedLobby.Default);
        Until(() => PhotonNetwork.room != null);
    }

    // Runs frames in real time until done holds (5 s at most).
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++, Thread.Sleep(10)) Engine.Frame();
        Assert.True(done());
    }

    [Fact]
    public void MatchmakingPairsTwoSearchingClientsInOneRoomOnOppositeTeams()
    {
        int port = FreePort();
        var server = new Matchmaking();
        server.Start(port);
        var clients = Enumerable.Range(0, 2).Select(_ => new NetClient(new NetPeerConfiguration("SF2-Matchmaking"))).ToArray();
        var answers = new (string room, bool isTeam1)?[2];
        foreach (NetClient c in clients) { c.Start(); c.Connect("127.0.0.1", port); }
        for (int i = 0; i < 1000 && answers.Any(a => a == null); i++, Thread.Sleep(10))
            for (int n = 0; n < 2; n++)
                for (NetIncomingMessage m; (m = clients[n].ReadMessage()) != null;)
                    if (m.MessageType == NetIncomingMessageType.StatusChanged && (NetConnectionStatus)m.ReadByte() == NetConnectionStatus.Connected)
                    {
                        NetOutgoingMessage search = clients[n].CreateMessage();
                        search.Write((byte)192);
                        search.Write(25.0);
                        search.Write(25.0 / 3);
                        search.Write(0);
                        clients[n].SendMessage(search, NetDeliveryMethod.ReliableOrdered);
                    }
                    else if (m.MessageType == NetIncomingMessageType.Data && m.ReadByte() == 75)
                        answers[n] = (m.ReadString(), m.ReadBoolean());
        foreach (NetClient c in clients) c.Shutdown("bye");
        server.Stop();

        Assert.NotNull(answers[0]?.room);
        Assert.Equal(answers[0]?.room, answers[1]?.room);
        Assert.NotEqual(answers[0]?.isTeam1, answers[1]?.isTeam1);
    }

    [Fact]
    public void PropertyValuesKeepTheirTypesThroughTheRelay()
    {
        var (relay, _) = StartRelay();
        Engine.Reset();
        JoinRoom("types", "types");

        var sent = new Hashtable { { "rating", 1315 }, { "multiplier", 0.5f }, { "mu", 29.395831692991514 }, { "isReady", true }, { "cape", "cape0" } };
        PhotonNetwork.room.SetCustomProperties(sent);
        Until(() => PhotonNetwork.room.customProperties.Count == sent.Count);
        Hashtable received = PhotonNetwork.room.customProperties;
        PhotonNetwork.Disconnect();
        relay.Stop();

        foreach (string key in sent.Keys) Assert.Equal(sent[key], received[key]);
    }

    // The peer's next message of that type (5 s at most).
    static NetIncomingMessage Next(NetClient peer, NetIncomingMessageType type)
    {
        NetIncomingMessage m;
        while ((m = peer.WaitMessage(5000)) != null && m.MessageType != type) { }
        Assert.NotNull(m);
        return m;
    }

    // The opponent: a second client speaking the relay's protocol (values typed by their first letter),
    // ready in that room; returns once the countdown has started.
    static NetClient Opponent(int port, string room)
    {
        var peer = new NetClient(new NetPeerConfiguration("SF2-Relay"));
        peer.Start();
        peer.Connect("127.0.0.1", port);
        while ((NetConnectionStatus)Next(peer, NetIncomingMessageType.StatusChanged).ReadByte() != NetConnectionStatus.Connected) { }
        foreach (string json in new[] { "{'op':'auth','user':'pb'}", "{'op':'join','room':'" + room + "','max':2,'name':'Bo','props':{'isTeam1':'b0','isReady':'b1','rating':'i1100','mu':'f27.5','sigma':'f7','mastery':'i0'}}" })
        {
            NetOutgoingMessage m = peer.CreateMessage();
            m.Write(json.Replace('\'', '"'));
            peer.SendMessage(m, NetDeliveryMethod.ReliableOrdered);
        }
        Until(() => DuelManager.instance != null && DuelManager.instance.currentState == DuelManager.State.Countdown);
        return peer;
    }

    [Fact]
    public void BothPlayersReadyStartTheCountdownAtTheRelaysTime()
    {
        var (relay, port) = StartRelay();
        Play.Start(Play.NewPrefs(), "wait 1");
        JoinRoom("pa", "duel");
        NetClient peer = Opponent(port, "duel");
        JObject rpc;
        while ((string)(rpc = JObject.Parse(Next(peer, NetIncomingMessageType.Data).ReadString()))["op"] != "rpc") { }
        peer.Shutdown("bye");
        relay.Stop();
        PhotonNetwork.Disconnect();

        Assert.Equal("CountdownStart", (string)rpc["method"]);
        Assert.Equal((double)rpc["t"], DuelManager.instance.countDownStartTime);
        Assert.True(PhotonNetwork.time - DuelManager.instance.countDownStartTime < 1);
        DuelHud hud = Play.Find<DuelHud>();
        Assert.Equal(new[] { "Bo", "1100" }, new[] { hud.names[1].text, hud.ratings[1].text });
        Assert.Equal(27.5f, MatchmakingManager.instance.players[1].mu);
    }

    [Fact]
    public void QuittingMidDuelLeavesTheRoomAtOnce()
    {
        var (relay, port) = StartRelay();
        Play.Start(Play.NewPrefs(), "wait 1");
        JoinRoom("pa", "quit");
        NetClient peer = Opponent(port, "quit");

        // What GameStart.Main does when quit is typed or the input ends.
        Engine.Send("OnApplicationQuit");
        JObject message;
        while ((string)(message = JObject.Parse(Next(peer, NetIncomingMessageType.Data).ReadString()))["op"] != "left") { }
        peer.Shutdown("bye");
        relay.Stop();
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void EndScreenRatesTheScoresAndGrantsJade()
    {
        Play.Start(Play.NewPrefs(), "wait 1");
        SceneLoader.instance.LoadScene(3);
        Play.Then("wait 1");
        DuelHud hud = Play.Find<DuelHud>();
        DuelPlayer[] players = MatchmakingManager.instance.players;

        // Ratings shown as 1000 + 40 (mean - 3 sd) of the new TrueSkill ratings (see the test below).
        foreach (var (mine, theirs, jade, result, rating, arrow) in new[] { (12, 3, 5, "youWin", 1315, "arrowWin"), (3, 12, 0, "youLose", 963, "arrowLose"), (4, 4, 2, "draw", 1225, "arrowWin") })
        {
            players[0] = new DuelPlayer("Ana", 1000, 25, 25f / 3) { score = mine };
            players[1] = new DuelPlayer("Bo", 1000, 25, 25f / 3) { score = theirs };
            SetupManager.rating = 1000;
            int jades = EconomyManager.GetInstance().jades;
            hud.ShowScores();

            Assert.Equal(jade, EconomyManager.GetInstance().jades - jades);
            Assert.Equal(Translator.TranslateText(result), hud.endGameWinOrLose.text);
            Assert.Equal(rating.ToString(), hud.endGameRating.text);
            Assert.Equal(rating, PlayerPrefs.GetInt("rating"));
            Assert.Equal(arrow, hud.rankArrowImage.sprite.name);
            Assert.Equal(new[] { mine.ToString(), theirs.ToString() }, hud.endGameScore.Select(t => t.text));
        }

        players[0] = new DuelPlayer("Ana", 1100, 28, 6);
        players[1] = new DuelPlayer("Bo", 900, 22, 7);
        SetupManager.rating = 1100;
        hud.ShowScores();
        Assert.Equal(new[] { "1100", "900" }, hud.ratings.Select(t => t.text));
        Assert.Equal(1100, PlayerPrefs.GetInt("rating"));
    }

    [Fact]
    public void TrueSkillMovesWinnerAndLoserApartAndADrawNarrowsBoth()
    {
        var a = new Moserware.Skills.Player(string.Empty, 0, new Rating(25, 25.0 / 3));
        var b = new Moserware.Skills.Player(string.Empty, 0, new Rating(25, 25.0 / 3));
        var calculator = new TwoTeamTrueSkillCalculator();
        Func<int, int, Rating[]> play = (ra, rb) =>
        {
            var r = calculator.CalculateNewRatings(GameInfo.DefaultGameInfo, Teams.Concat(new Team(a), new Team(b)), ra, rb);
            return new[] { r[a], r[b] };
        };

        // Worked from the formulas: c = sqrt(2 (sigma^2 + tau^2) + 2 beta^2), eps from the 10% draw margin,
        // winner mean + (sigma^2 + tau^2) / c * v, sd sqrt((sigma^2 + tau^2) (1 - (sigma^2 + tau^2) / c^2 * w)).
        foreach (var (ratings, means, sd) in new[] { (play(1, 2), new[] { 29.3958, 20.6042 }, 7.1715), (play(2, 1), new[] { 20.6042, 29.3958 }, 7.1715), (play(1, 1), new[] { 25.0, 25.0 }, 6.4575) })
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(means[i], ratings[i].Mean, 4);
                Assert.Equal(sd, ratings[i].StandardDeviation, 4);
            }
    }
}
