// Stand-in for the rooms SDK (PUN: PhotonNetwork, PhotonView, PhotonPlayer and the rest, and
// ExitGames.Client.Photon.Hashtable). Offline for now: the local player and its properties only.
using System;
using System.Collections.Generic;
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

public enum PhotonTargets { All, Others, MasterClient }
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
    public string name;
    public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (System.Collections.DictionaryEntry e in propertiesToSet) customProperties[e.Key] = e.Value;
    }
}

public class Room
{
    public int playerCount;
    public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false) { }
}

public class PhotonView : MonoBehaviour
{
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) { }
}

public static class PhotonNetwork
{
    public static PhotonPlayer player { get; } = new PhotonPlayer();
    public static PhotonPlayer[] otherPlayers { get; } = new PhotonPlayer[0];
    public static PhotonPlayer[] playerList { get { return new[] { player }; } }
    public static Room room { get; private set; }
    public static AuthenticationValues AuthValues;
    public static bool isMessageQueueRunning = true;
    public static bool connected { get { return false; } }
    public static bool insideLobby { get { return false; } }
    public static bool isMasterClient { get { return false; } }
    public static double time { get { return Time.unscaledTime; } }

    public static bool ConnectUsingSettings(string gameVersion) { Debug.Log("rooms: no relay to connect to"); return false; }
    public static bool JoinLobby(TypedLobby lobby) { return false; }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby) { return false; }
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer) { return false; }
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) { return null; }
    public static void Disconnect() { }
}
