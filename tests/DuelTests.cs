using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using Moserware.Skills;
using Moserware.Skills.TrueSkill;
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
    static Relay StartRelay()
    {
        int port = FreePort();
        var relay = new Relay(new Backend("127.0.0.1"));
        relay.Start(port);
        Environment.SetEnvironmentVariable("GAME_RELAY_PORT", port.ToString());
        return relay;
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
        Relay relay = StartRelay();
        Engine.Reset();
        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.AddAuthParameter("user", "types");
        PhotonNetwork.ConnectUsingSettings("1.0");
        Until(() => PhotonNetwork.connected);
        PhotonNetwork.JoinOrCreateRoom("types", new RoomOptions { maxPlayers = 2 }, TypedLobby.Default);
        Until(() => PhotonNetwork.room != null);

        var sent = new Hashtable { { "rating", 1315 }, { "multiplier", 0.5f }, { "mu", 29.395831692991514 }, { "isReady", true }, { "cape", "cape0" } };
        PhotonNetwork.room.SetCustomProperties(sent);
        Until(() => PhotonNetwork.room.customProperties.Count == sent.Count);
        Hashtable received = PhotonNetwork.room.customProperties;
        PhotonNetwork.Disconnect();
        relay.Stop();

        foreach (string key in sent.Keys) Assert.Equal(sent[key], received[key]);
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
