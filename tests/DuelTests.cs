using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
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

    // A relay (with its backend) on a free port that the rooms stand-in of this process talks to.
    static (Relay, Backend, int) StartRelay()
    {
        int port = FreePort();
        var backend = new Backend("127.0.0.1");
        var relay = new Relay(backend);
        relay.Start(port);
        Environment.SetEnvironmentVariable("GAME_RELAY_PORT", port.ToString());
        return (relay, backend, port);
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

    // The peer's next message of that type (5 s at most).
    static NetIncomingMessage Next(NetClient peer, NetIncomingMessageType type)
    {
        NetIncomingMessage m;
        while ((m = peer.WaitMessage(5000)) != null && m.MessageType != type) { }
        Assert.NotNull(m);
        return m;
    }

    // A client of that app id connected to this machine's port.
    static NetClient Connect(string appId, int port)
    {
        var peer = new NetClient(new NetPeerConfiguration(appId));
        peer.Start();
        peer.Connect("127.0.0.1", port);
        while ((NetConnectionStatus)Next(peer, NetIncomingMessageType.StatusChanged).ReadByte() != NetConnectionStatus.Connected) { }
        return peer;
    }

    // The opponent "Bo": a client speaking the relay's protocol (values typed by their first letter) that
    // signs in as bo, joins that room with those properties and forwards them to the backend, as the game does.
    static NetClient Opponent(int port, string room, string props)
    {
        NetClient peer = Connect("SF2-Relay", port);
        foreach (string json in new[] { "{'op':'auth','user':'bo'}", "{'op':'join','room':'" + room + "','max':2,'name':'Bo','props':" + props + "}", "{'op':'pprops','web':true,'props':" + props + "}" })
        {
            NetOutgoingMessage m = peer.CreateMessage();
            m.Write(json.Replace('\'', '"'));
            peer.SendMessage(m, NetDeliveryMethod.ReliableOrdered);
        }
        return peer;
    }

    // This game signed in as user in that room against a ready opponent with those properties, once the countdown has started.
    static (Relay, Backend, NetClient) Countdown(string user, string room, string props)
    {
        var (relay, backend, port) = StartRelay();
        Play.Start(Play.NewPrefs(), "wait 1");
        JoinRoom(user, room);
        NetClient peer = Opponent(port, room, props);
        Until(() => DuelManager.instance != null && DuelManager.instance.currentState == DuelManager.State.Countdown);
        return (relay, backend, peer);
    }

    // The peer's next relay message with that op.
    static JObject NextOp(NetClient peer, string op)
    {
        JObject m;
        while ((string)(m = JObject.Parse(Next(peer, NetIncomingMessageType.Data).ReadString()))["op"] != op) { }
        return m;
    }

    [Fact]
    public void DuelSearchPairsWithASecondSearcherAndLoadsTheDuel()
    {
        var (relay, _, port) = StartRelay();
        var matchmaking = new Matchmaking();
        matchmaking.Start(1946); // the port MatchmakingManager connects to
        NetClient searcher = Connect("SF2-Matchmaking", 1946);
        NetOutgoingMessage search = searcher.CreateMessage();
        search.Write((byte)192);
        search.Write(25.0);
        search.Write(25.0 / 3);
        search.Write(0);
        searcher.SendMessage(search, NetDeliveryMethod.ReliableOrdered);

        Play.Start(Play.NewPrefs(), "wait 1", "press MultiplayerInfoPopup.Open");
        Until(() => PhotonNetwork.room != null);
        NetIncomingMessage paired = Next(searcher, NetIncomingMessageType.Data);
        Assert.Equal(75, paired.ReadByte());
        string room = paired.ReadString();
        bool searcherIsTeam1 = paired.ReadBoolean();
        NetClient peer = Opponent(port, room, "{'isTeam1':'b" + (searcherIsTeam1 ? 1 : 0) + "','isReady':'b0'}");
        Until(() => Engine.sceneIndex == 4 && PhotonNetwork.otherPlayers.Length == 1);
        bool isTeam1 = (bool)PhotonNetwork.player.customProperties["isTeam1"];
        string opponent = PhotonNetwork.otherPlayers[0].name;
        foreach (NetClient c in new[] { searcher, peer }) c.Shutdown("bye");
        matchmaking.Stop();
        relay.Stop();
        PhotonNetwork.Disconnect();

        Assert.Equal("Bo", opponent);
        Assert.NotEqual(searcherIsTeam1, isTeam1);
    }

    [Fact]
    public void BothPlayersReadyStartTheCountdownAtTheRelaysTime()
    {
        var (relay, _, peer) = Countdown("pa", "duel", "{'isTeam1':'b0','isReady':'b1','rating':'i1100','mu':'f27.5','sigma':'f7','mastery':'i0'}");
        JObject rpc = NextOp(peer, "rpc");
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
    public void DuelGameOverRatesBothPlayersForTheNextAuthentication()
    {
        var (relay, backend, peer) = Countdown("ana", "duel", "{'isTeam1':'b0','isReady':'b1','rating':'i1000','mu':'f25','sigma':'f8.333','mastery':'i0'}");
        MatchmakingManager.instance.players[0].score = 2;
        MatchmakingManager.instance.players[1].score = 1;
        DuelManager.instance.ChangeState(DuelManager.State.GameOver);
        Until(() => backend.Players["ana"].Mu != 25);
        PhotonNetwork.Disconnect();
        Play.Start(Play.NewPrefs(), "wait 1");
        // On a device whose locale writes decimals with a comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            PhotonNetwork.ConnectUsingSettings("1.0");
            Until(() => PhotonNetwork.connected);
        }
        finally { CultureInfo.CurrentCulture = culture; }
        peer.Shutdown("bye");
        relay.Stop();
        PhotonNetwork.Disconnect();

        Assert.Equal(1315, (int)SetupManager.rating);
        Assert.Equal(963, backend.Players["bo"].Rating);
    }

    [Fact]
    public void NotPausedKeepsTheDuelAndQuittingMidDuelLeavesTheRoomAtOnce()
    {
        var (relay, _, peer) = Countdown("pa", "quit", "{'isTeam1':'b0','isReady':'b1','rating':'i1100','mu':'f27.5','sigma':'f7','mastery':'i0'}");

        // What the engine sends a starting or resumed component.
        DuelManager.instance.SendMessage("OnApplicationPause", false, SendMessageOptions.DontRequireReceiver);
        Play.Then("wait 0.5");
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(4, Engine.sceneIndex);

        // What GameStart.Main does when quit is typed or the input ends.
        Engine.Send("OnApplicationQuit");
        NextOp(peer, "left");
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
}
