// Stand-in for the game's matchmaking server (Lidgren UDP, app id SF2-Matchmaking): a connected client
// sends 192, mu, sigma, priority; two searching clients are paired and each gets 75, a new room name
// and isTeam1 (true for the one that waited, false for the other).
using Lidgren.Network;

public class Matchmaking
{
    NetServer server;
    NetConnection waiting;
    int rooms;

    public void Start(int port)
    {
        server = new NetServer(new NetPeerConfiguration("SF2-Matchmaking") { Port = port });
        server.Start();
        new Thread(() =>
        {
            while (server.Status == NetPeerStatus.Running)
            {
                NetIncomingMessage m = server.WaitMessage(100);
                if (m == null) continue;
                if (m.MessageType == NetIncomingMessageType.Data && m.ReadByte() == 192)
                    Search(m.SenderConnection, m.ReadDouble(), m.ReadDouble(), m.ReadInt32());
                server.Recycle(m);
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => server?.Shutdown("bye");

    void Search(NetConnection client, double mu, double sigma, int priority)
    {
        Console.WriteLine($"matchmaking: {client.RemoteEndPoint} searching (mu {mu}, sigma {sigma}, priority {priority})");
        if (waiting == null || waiting == client || waiting.Status != NetConnectionStatus.Connected)
        {
            waiting = client;
            return;
        }
        string room = "duel" + ++rooms;
        Console.WriteLine($"matchmaking: {waiting.RemoteEndPoint} and {client.RemoteEndPoint} paired in {room}");
        Send(waiting, room, true);
        Send(client, room, false);
        waiting = null;
    }

    void Send(NetConnection client, string room, bool isTeam1)
    {
        NetOutgoingMessage m = server.CreateMessage();
        m.Write((byte)75);
        m.Write(room);
        m.Write(isTeam1);
        server.SendMessage(m, client, NetDeliveryMethod.ReliableOrdered);
    }
}
