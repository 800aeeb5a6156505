// Stand-in for the rooms service that the rooms SDK stand-in (stubs/Client/Photon.cs) connects to: UDP
// (Lidgren, app id SF2-Relay), one JSON object a message each way, reliable and ordered. Custom authentication answered from the backend's data, rooms with
// players, player and room properties (values kept as the client encodes them; changes sent with webForward
// also go to the backend), master client, RPCs stamped with the relay's clock, scene objects cached for
// players who join later.
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text.Json.Nodes;
using Lidgren.Network;

public class Relay
{
    class Client { public NetConnection Conn; public int Id; public string User, Name; public JsonObject Props = new(); public Room Room; }
    class Room { public string Name; public int Max, Master; public readonly List<Client> Players = new(); public readonly JsonObject Props = new(); public readonly List<JsonObject> Objects = new(); }

    readonly Backend backend;
    readonly Dictionary<string, Room> rooms = new();
    readonly Stopwatch clock = Stopwatch.StartNew();
    NetServer server;
    int ids;

    public Relay(Backend backend) { this.backend = backend; }

    public void Start(int port)
    {
        server = new NetServer(new NetPeerConfiguration("SF2-Relay") { Port = port });
        server.Start();
        new Thread(() =>
        {
            while (server.Status == NetPeerStatus.Running)
            {
                NetIncomingMessage m = server.WaitMessage(100);
                if (m == null) continue;
                if (m.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    var status = (NetConnectionStatus)m.ReadByte();
                    if (status == NetConnectionStatus.Connected) m.SenderConnection.Tag = new Client { Conn = m.SenderConnection, Id = ++ids };
                    else if (status == NetConnectionStatus.Disconnected && m.SenderConnection.Tag is Client gone) Leave(gone);
                }
                else if (m.MessageType == NetIncomingMessageType.Data && m.SenderConnection.Tag is Client c)
                    Handle(c, JsonNode.Parse(m.ReadString()).AsObject());
                server.Recycle(m);
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => server?.Shutdown("bye");

    void Handle(Client c, JsonObject m)
    {
        Room r = c.Room;
        switch ((string)m["op"])
        {
            case "auth":
                string user = (string)m["user"];
                if (string.IsNullOrEmpty(user))
                {
                    Send(c, new JsonObject { ["op"] = "authfailed", ["message"] = "no user" });
                    break;
                }
                c.User = user;
                var q = new NameValueCollection { ["user"] = user, ["username"] = (string)m["username"] };
                Send(c, new JsonObject { ["op"] = "auth", ["id"] = c.Id, ["data"] = JsonNode.Parse(backend.Handle("/authentication.php", q).body) });
                break;
            case "join":
                Leave(c);
                string name = (string)m["room"];
                bool created = !rooms.TryGetValue(name, out r);
                if (created) rooms[name] = r = new Room { Name = name, Max = (int)m["max"], Master = c.Id };
                if (r.Max > 0 && r.Players.Count >= r.Max)
                {
                    Send(c, new JsonObject { ["op"] = "joinfailed", ["message"] = "room full" });
                    break;
                }
                c.Name = (string)m["name"];
                Merge(c.Props, m["props"]);
                All(r, new JsonObject { ["op"] = "enter", ["player"] = Info(c) });
                r.Players.Add(c);
                c.Room = r;
                Send(c, new JsonObject
                {
                    ["op"] = "joined", ["created"] = created, ["master"] = r.Master, ["props"] = r.Props.DeepClone(),
                    ["players"] = new JsonArray(r.Players.Where(p => p != c).Select(Info).ToArray())
                });
                foreach (JsonObject o in r.Objects) Send(c, o);
                Console.WriteLine($"relay: {c.Name} joined {name} ({r.Players.Count} in it)");
                break;
            case "pprops":
                Merge(c.Props, m["props"]);
                m["id"] = c.Id;
                if (r == null) break;
                if ((bool?)m["web"] == true) backend.Forward(r.Name, c.User, m["props"].AsObject());
                All(r, m, c);
                break;
            case "rprops":
                if (r == null) break;
                Merge(r.Props, m["props"]);
                if ((bool?)m["web"] == true) backend.Forward(r.Name, null, m["props"].AsObject());
                All(r, m);
                break;
            case "master":
                if (r == null || r.Master != c.Id) break;
                r.Master = (int)m["id"];
                All(r, m);
                break;
            case "rpc":
                if (r != null) All(r, m);
                break;
            case "inst":
                if (r == null) break;
                r.Objects.Add(m);
                All(r, m, c);
                break;
        }
    }

    void Leave(Client c)
    {
        Room r = c.Room;
        if (r == null) return;
        r.Players.Remove(c);
        c.Room = null;
        if (r.Players.Count == 0)
        {
            rooms.Remove(r.Name);
            return;
        }
        if (r.Master == c.Id) r.Master = r.Players[0].Id;
        All(r, new JsonObject { ["op"] = "left", ["id"] = c.Id, ["master"] = r.Master });
    }

    static JsonObject Info(Client c) => new() { ["id"] = c.Id, ["name"] = c.Name, ["props"] = c.Props.DeepClone() };

    static void Merge(JsonObject into, JsonNode props)
    {
        foreach (var p in props.AsObject()) into[p.Key] = p.Value?.DeepClone();
    }

    void All(Room r, JsonObject m, Client except = null)
    {
        foreach (Client p in r.Players.Where(p => p != except)) Send(p, m);
    }

    // Every message carries the relay's clock in seconds ("t") as of its first send: the clients' shared
    // time and the one stamp of an RPC on every client.
    void Send(Client c, JsonObject m)
    {
        if (!m.ContainsKey("t")) m["t"] = clock.Elapsed.TotalSeconds;
        NetOutgoingMessage o = server.CreateMessage();
        o.Write(m.ToJsonString());
        server.SendMessage(o, c.Conn, NetDeliveryMethod.ReliableOrdered);
    }
}
