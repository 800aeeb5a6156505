// Stand-in for the rooms SDK (PUN: PhotonNetwork, PhotonView, PhotonPlayer and the rest, and
// ExitGames.Client.Photon.Hashtable): a client of the server stand-in's room relay (stubs/Server/Relay.cs,
// UDP with Lidgren, one JSON object a message) at GAME_SERVER:GAME_RELAY_PORT (default 127.0.0.1:5055). A background
// thread reads; the events are handled at the start of each frame while isMessageQueueRunning, and the
// callbacks go by name to every running MonoBehaviour. Property values keep their type (int, float,
// double, bool, string).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Lidgren.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Property table; a missing key reads as null.</summary>
    public class Hashtable : System.Collections.Hashtable { }
}

namespace Photon
{
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All }
public enum CustomAuthenticationType { Custom, None }

public struct PhotonMessageInfo
{
    public double timestamp;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public bool isVisible = true;
    public int maxPlayers;
    public int EmptyRoomTtl;
}

public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
    public void AddAuthParameter(string key, string value) { parameters[key] = value; }
}

public class PhotonPlayer
{
    internal int id;
    public string name;
    public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    /// <summary>Sets them here at once; the local player's go to the others in its room through the relay
    /// (with webForward also to the backend).</summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (DictionaryEntry e in propertiesToSet.Cast<DictionaryEntry>().ToList()) customProperties[e.Key] = e.Value;
        if (this == PhotonNetwork.player) PhotonNetwork.Send(new JObject { ["op"] = "pprops", ["props"] = PhotonNetwork.Encode(propertiesToSet), ["web"] = webForward });
    }
}

public class Room
{
    public int playerCount { get { return PhotonNetwork.playerList.Length; } }
    public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    /// <summary>Changes them on every client in the room when the relay sends them back (with webForward the
    /// relay also hands them to the backend).</summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        PhotonNetwork.Send(new JObject { ["op"] = "rprops", ["props"] = PhotonNetwork.Encode(propertiesToSet), ["web"] = webForward });
    }
}

public class PhotonView : MonoBehaviour
{
    public int viewID;

    /// <summary>Runs the [PunRPC] method of that name on this view's object on every client in the room.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.Send(new JObject { ["op"] = "rpc", ["view"] = viewID, ["method"] = methodName, ["args"] = new JArray(parameters.Select(PhotonNetwork.Encode)) });
    }
}

public static class PhotonNetwork
{
    class Link
    {
        public readonly ConcurrentQueue<JObject> inbox = new ConcurrentQueue<JObject>();
        public NetClient client;
    }

    static Link link;
    static readonly List<PhotonPlayer> others = new List<PhotonPlayer>();
    static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    static double offset;
    static int masterId, made;

    static PhotonNetwork() { Engine.update += Dispatch; }

    public static PhotonPlayer player { get; } = new PhotonPlayer();
    public static PhotonPlayer[] otherPlayers { get { return others.ToArray(); } }
    public static PhotonPlayer[] playerList { get { return new[] { player }.Concat(others).ToArray(); } }
    public static Room room { get; private set; }
    public static AuthenticationValues AuthValues;
    public static bool isMessageQueueRunning = true;
    public static bool connected { get; private set; }
    public static bool insideLobby { get; private set; }
    public static bool isMasterClient { get { return room != null && masterId == player.id; } }
    /// <summary>The relay's clock in seconds (the offset is taken when the relay answers the authentication).</summary>
    public static double time { get { return clock.Elapsed.TotalSeconds + offset; } }

    /// <summary>Connects and authenticates with AuthValues' parameters; callbacks follow on the frame loop.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (link != null) return false;
        string host = Environment.GetEnvironmentVariable("GAME_SERVER") is string h && h != "" ? h : "127.0.0.1";
        int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_RELAY_PORT"), out int p) ? p : 5055;
        var l = new Link { client = new NetClient(new NetPeerConfiguration("SF2-Relay")) };
        l.client.Start();
        l.client.Connect(host, port);
        if (!Connected(l.client))
        {
            Debug.Log("rooms: cannot connect to " + host + ":" + port);
            l.client.Shutdown("bye");
            return false;
        }
        new Thread(() =>
        {
            while (l.client.Status == NetPeerStatus.Running)
            {
                NetIncomingMessage message = l.client.WaitMessage(100);
                if (message == null) continue;
                if (message.MessageType == NetIncomingMessageType.Data)
                {
                    var m = JObject.Parse(message.ReadString());
                    if ((string)m["op"] == "auth") offset = (double)m["t"] - clock.Elapsed.TotalSeconds;
                    l.inbox.Enqueue(m);
                }
                else if (message.MessageType == NetIncomingMessageType.StatusChanged && (NetConnectionStatus)message.ReadByte() == NetConnectionStatus.Disconnected)
                    l.inbox.Enqueue(new JObject { ["op"] = "closed" });
                l.client.Recycle(message);
            }
        }) { IsBackground = true }.Start();
        link = l;
        var parameters = AuthValues?.parameters ?? new Dictionary<string, string>();
        Send(new JObject { ["op"] = "auth", ["user"] = parameters.GetValueOrDefault("user"), ["username"] = parameters.GetValueOrDefault("username") });
        return true;
    }

    /// <summary>Reads the client's messages until it is connected (true) or 5 s have passed.</summary>
    static bool Connected(NetPeer client)
    {
        for (var until = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < until;)
        {
            NetIncomingMessage message = client.WaitMessage(100);
            if (message?.MessageType == NetIncomingMessageType.StatusChanged && (NetConnectionStatus)message.ReadByte() == NetConnectionStatus.Connected) return true;
        }
        return false;
    }

    public static bool JoinLobby(TypedLobby lobby)
    {
        if (!connected) return false;
        link.inbox.Enqueue(new JObject { ["op"] = "lobby" });
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        if (!connected) return false;
        Send(new JObject { ["op"] = "join", ["room"] = roomName, ["max"] = options.maxPlayers, ["name"] = player.name, ["props"] = Encode(player.customProperties) });
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient) return false;
        Send(new JObject { ["op"] = "master", ["id"] = masterClientPlayer.id });
        return true;
    }

    /// <summary>The master makes it here at once and, with the same view id, on the others in the room
    /// (also on those who join later).</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient) return null;
        int viewId = player.id * 1000 + ++made;
        Send(new JObject { ["op"] = "inst", ["prefab"] = prefabName, ["view"] = viewId, ["at"] = new JArray(position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w) });
        return Make(prefabName, viewId, position, rotation);
    }

    public static void Disconnect()
    {
        if (link == null) return;
        link.client.Shutdown("bye");
        link = null;
        connected = insideLobby = false;
        room = null;
        others.Clear();
    }

    internal static void Send(JObject m)
    {
        if (link == null) return;
        NetOutgoingMessage message = link.client.CreateMessage();
        message.Write(m.ToString(Formatting.None));
        link.client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
    }

    // Values travel as strings that start with their type: i int, f float, d double, b bool, s string.
    internal static JToken Encode(object value)
    {
        switch (value)
        {
            case int i: return "i" + i.ToString(CultureInfo.InvariantCulture);
            case float f: return "f" + f.ToString("R", CultureInfo.InvariantCulture);
            case double d: return "d" + d.ToString("R", CultureInfo.InvariantCulture);
            case bool b: return b ? "b1" : "b0";
            case string s: return "s" + s;
            case IDictionary table: return new JObject(table.Cast<DictionaryEntry>().Select(e => new JProperty((string)e.Key, Encode(e.Value))));
            default: throw new ArgumentException("rooms: cannot send a " + value?.GetType().Name);
        }
    }

    static object Decode(JToken token)
    {
        string s = (string)token;
        string rest = s.Substring(1);
        switch (s[0])
        {
            case 'i': return int.Parse(rest, CultureInfo.InvariantCulture);
            case 'f': return float.Parse(rest, CultureInfo.InvariantCulture);
            case 'd': return double.Parse(rest, CultureInfo.InvariantCulture);
            case 'b': return rest == "1";
            default: return rest;
        }
    }

    static ExitGames.Client.Photon.Hashtable Table(JToken props)
    {
        var table = new ExitGames.Client.Photon.Hashtable();
        foreach (var p in ((JObject)props).Properties()) table[p.Name] = Decode(p.Value);
        return table;
    }

    static PhotonPlayer Player(JToken info)
    {
        var p = new PhotonPlayer { id = (int)info["id"], name = (string)info["name"] };
        foreach (DictionaryEntry e in Table(info["props"])) p.customProperties[e.Key] = e.Value;
        return p;
    }

    static void Dispatch()
    {
        while (isMessageQueueRunning && link != null && link.inbox.TryDequeue(out var m)) Handle(m);
    }

    static void Handle(JObject m)
    {
        switch ((string)m["op"])
        {
            case "auth":
                player.id = (int)m["id"];
                connected = true;
                Callback("OnCustomAuthenticationResponse", m["data"].ToObject<Dictionary<string, object>>());
                Callback("OnConnectedToMaster");
                break;
            case "authfailed":
                Disconnect();
                Callback("OnCustomAuthenticationFailed", (string)m["message"]);
                break;
            case "closed":
                Disconnect();
                break;
            case "lobby":
                insideLobby = true;
                Callback("OnJoinedLobby");
                break;
            case "joinfailed":
                Callback("OnPhotonJoinRoomFailed", new object[] { (short)32765, (string)m["message"] });
                break;
            case "joined":
                insideLobby = false;
                room = new Room();
                foreach (DictionaryEntry e in Table(m["props"])) room.customProperties[e.Key] = e.Value;
                masterId = (int)m["master"];
                others.Clear();
                others.AddRange(m["players"].Select(Player));
                if ((bool)m["created"]) Callback("OnCreatedRoom");
                Callback("OnJoinedRoom");
                break;
            case "enter":
                others.Add(Player(m["player"]));
                break;
            case "left":
                others.RemoveAll(p => p.id == (int)m["id"]);
                masterId = (int)m["master"];
                break;
            case "master":
                masterId = (int)m["id"];
                break;
            case "pprops":
                var changed = others.FirstOrDefault(p => p.id == (int)m["id"]);
                if (changed != null) foreach (DictionaryEntry e in Table(m["props"])) changed.customProperties[e.Key] = e.Value;
                break;
            case "rprops":
                if (room == null) break;
                var props = Table(m["props"]);
                foreach (DictionaryEntry e in props) room.customProperties[e.Key] = e.Value;
                Callback("OnPhotonCustomRoomPropertiesChanged", props);
                break;
            case "inst":
                var at = m["at"].Select(v => (float)v).ToArray();
                Make((string)m["prefab"], (int)m["view"], new Vector3(at[0], at[1], at[2]), new Quaternion(at[3], at[4], at[5], at[6]));
                break;
            case "rpc":
                Rpc(m);
                break;
        }
    }

    static GameObject Make(string prefabName, int viewId, Vector3 position, Quaternion rotation)
    {
        var copy = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
        copy.GetComponent<PhotonView>().viewID = viewId;
        return copy;
    }

    static void Rpc(JObject m)
    {
        var view = Engine.Find<PhotonView>().FirstOrDefault(v => v.viewID == (int)m["view"]);
        if (view == null) { Debug.Log("rooms: no view " + m["view"] + " for " + m["method"]); return; }
        var args = m["args"].Select(Decode).ToList();
        var info = new PhotonMessageInfo { timestamp = (double)m["t"] };
        foreach (var b in view.gameObject.components.OfType<MonoBehaviour>().ToList())
            foreach (var method in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == (string)m["method"] && x.IsDefined(typeof(PunRPC))))
            {
                var call = method.GetParameters().LastOrDefault()?.ParameterType == typeof(PhotonMessageInfo) ? args.Append(info) : args;
                try { method.Invoke(b, call.ToArray()); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
    }

    static void Callback(string name, object value = null) { Engine.Send(name, value); }
}
