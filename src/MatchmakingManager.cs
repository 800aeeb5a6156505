/*
 * Finds a duel opponent and moves the player into a shared Photon room. SearchForGames first
 * brings Photon to a joined lobby, re-entering through OnConnectedToMaster and OnJoinedLobby, and
 * then opens a Lidgren link to the matchmaking server. Update polls that link: on connect it sends
 * the rating request, on a "priority" drop it reconnects with a higher priority, and on a room
 * message OnRoomMessage leaves matchmaking and joins the named room. currentStatus records each
 * stage for the UI, and the popup's shouldBeSearching decides whether the link may stay open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;
using Lidgren.Network;
using Moserware.Skills;
using ExitGames.Client.Photon;

public class MatchmakingManager : Photon.PunBehaviour {
	public enum status {
		Idle,
		ConnectingPhotonLobby,
		ConnectingMatchmakingServer,
		SearchingGame,
		StartingGame,
		InGame,
		AfterOver
	}
	public static MatchmakingManager instance;
	public DuelPlayer[] players = new DuelPlayer[2];

	NetPeer client;
	NetConnection server;
	public float searchStartTime;
	/// <summary>
	/// While this is false, Update drops an open matchmaking connection every frame.
	/// </summary>
	public bool shouldBeSearching;

	const int port=1946;
	float mu, sigma;
	public status currentStatus=status.Idle;
	NetIncomingMessage message;
	/// <summary>
	/// Reset to 0 by SearchForGames and raised by one each time the server closes the link with the
	/// reason "priority".
	/// </summary>
	int priority;
	/// <summary>
	/// Any later copy destroys itself. The survivor keeps a started client and persists across
	/// scene loads.
	/// </summary>
	void Awake () {
		if (instance!=null) {
			Destroy (gameObject);
			return;
		}
		instance=this;

		NetPeerConfiguration config=new NetPeerConfiguration("SF2-Matchmaking");
		config.ConnectionTimeout=5;
		config.PingInterval=1;
		client=new NetClient(config);
		client.Start();
		DontDestroyOnLoad (gameObject);
		currentStatus=status.Idle;
	}

	void Update() {
		if (client!=null && client.ConnectionsCount>0 && !instance.shouldBeSearching) {
			server.Disconnect("bye");
		}
		if ((message=client.ReadMessage())!=null) {
			switch (message.MessageType) {
			// Only data whose first byte matches the tag is a room assignment, and it carries the
			// room name and then the team flag.
			case NetIncomingMessageType.Data:
				if (message.ReadByte()!=75)
					break;
				string roomName=message.ReadString();
				bool isTeam1=message.ReadBoolean();
				OnRoomMessage(roomName, isTeam1);
				break;
			case NetIncomingMessageType.StatusChanged:
				switch (message.SenderConnection.Status) {
				case NetConnectionStatus.Connected:
					ChangeStatus (status.SearchingGame);
					SendConnectionMessage(25,5, priority);
					break;
				case NetConnectionStatus.Disconnected:
					// Status messages hold a status byte before the reason, so that byte is
					// skipped first. The reason "priority" reconnects and resends at priority+1,
					// so after two such drops the request sends 2; any other reason ends the
					// search.
					message.ReadByte();
					if (message.ReadString()=="priority") {
						priority++;
						Connect ();
					} else {
						ChangeStatus (status.Idle);
					}
					break;
				}
				break;
			case NetIncomingMessageType.DebugMessage:
				break;
			}
			client.Recycle(message);
		}
	}

	void SendConnectionMessage(double mu, double sigma, int priority) {
		if (client.ConnectionsCount>0) 
		{
			NetOutgoingMessage message=client.CreateMessage();
			message.Write((byte)192);
			message.Write(mu);
			message.Write(sigma);
			message.Write(priority);
			client.SendMessage(message, server, NetDeliveryMethod.ReliableOrdered);
		}
	}

	public void Disconnect() {
		PhotonNetwork.Disconnect ();
		if (server!=null && client.ConnectionsCount>0) {
			server.Disconnect ("bye");
		}
	}

	/// <summary>
	/// Builds a new peer for each attempt. The outcome arrives later as a StatusChanged message in
	/// Update.
	/// </summary>
	void Connect() {
		if (server!=null)
			server.Disconnect ("bye");
		client.Shutdown ("bye");
		client = null;
		server = null;
		NetPeerConfiguration config=new NetPeerConfiguration("SF2-Matchmaking");
		config.ConnectionTimeout=5;
		config.PingInterval=1;
		client=new NetClient(config);
		client.Start();
		DontDestroyOnLoad (gameObject);
		server = client.Connect (SetupManager.duelIp, port);
	}

	void OnRoomMessage(string roomName, bool isTeam1){
		#region leave current room
		// The matchmaking link is dropped first, and the team and not-ready flags are set on the
		// local player before joining.
		if (server!=null && client.ConnectionsCount>0) {
			server.Disconnect ("bye");
		}
		#endregion
		#region room configuration
		Analytics.CustomEvent ("MatchedWithOpponent");
		RoomOptions roomOptions= new RoomOptions(){ isVisible=false, maxPlayers=2};
		roomOptions.EmptyRoomTtl = 0;
		ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable ();
		prop.Add("isTeam1", isTeam1);
		prop.Add ("isReady", false);

		PhotonNetwork.player.SetCustomProperties(prop);


		ChangeStatus (status.StartingGame);
		PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
		#endregion
	}

	public override void OnConnectedToMaster ()
	{
		PhotonNetwork.JoinLobby (TypedLobby.Default);
	}
		
	public override void OnJoinedLobby ()
	{
		if (currentStatus==status.ConnectingPhotonLobby)
		{
			SearchForGames();
		}
	}
		
	/// <summary>
	/// Photon dispatch stays paused while the next scene loads, until OnLevelWasLoaded sees level
	/// 4.
	/// </summary>
	public override void OnJoinedRoom ()
	{
		PhotonNetwork.player.SetCustomProperties (PhotonNetwork.player.customProperties, null, true);
		PhotonNetwork.isMessageQueueRunning = false;
        SceneLoader.instance.LoadScene(3);
    }

	/// <summary>
	/// Each branch advances one stage: when not connected it authenticates and connects, when
	/// connected it joins the lobby, and when in the lobby it connects to matchmaking.
	/// </summary>
	public void SearchForGames(){
		if (PhotonNetwork.insideLobby) {
			if (client.ConnectionsCount > 0)
				server.Disconnect("bye");
			ChangeStatus(status.ConnectingMatchmakingServer);
			priority=0;
			Connect();
		}else if (PhotonNetwork.connected) {
			ChangeStatus (status.ConnectingPhotonLobby);
			PhotonNetwork.JoinLobby (TypedLobby.Default);
		} else {
			ChangeStatus (status.ConnectingPhotonLobby);
			PhotonNetwork.AuthValues=new AuthenticationValues();
			PhotonNetwork.AuthValues.AuthType=CustomAuthenticationType.Custom;
			PhotonNetwork.AuthValues.AddAuthParameter ("user",UnityEngine.Social.localUser.id);
			PhotonNetwork.AuthValues.AddAuthParameter ("username",UnityEngine.Social.localUser.userName);
			PhotonNetwork.ConnectUsingSettings ("1.0");

		}
	}
		
	/// <summary>
	/// searchStartTime is stamped only on entering SearchingGame from another status, so priority
	/// reconnects, which reach SearchingGame again, keep the original start.
	/// </summary>
	public void ChangeStatus (status newStatus)
	{
		if (newStatus == status.SearchingGame) {
			if (currentStatus != newStatus) {
				searchStartTime = Time.unscaledTime;
			}
		}
		currentStatus = newStatus;
	}

    /// <summary>
    /// Reads "name", "mu" and "sigma", the last two as strings parsed with the invariant culture.
    /// The rating is 1000 + (mu − 3·sigma)·40, so mu 25 and sigma 5 give 1000 + 10·40 = 1400.
    /// </summary>
    protected void OnCustomAuthenticationResponse(Dictionary<string,object> data)
    {
		PhotonNetwork.player.name = data ["name"].ToString();

		SetupManager.rating = (int)(1000 + (float.Parse(((string)data ["mu"]), CultureInfo.InvariantCulture)-float.Parse (((string)data ["sigma"]), CultureInfo.InvariantCulture) * 3f) * 40f);
		SetupManager.SaveRating ();
		players [0] = new DuelPlayer (PhotonNetwork.player.name, SetupManager.rating, float.Parse(((string)data ["mu"]), CultureInfo.InvariantCulture),float.Parse((string)data ["sigma"], CultureInfo.InvariantCulture), null);
		
		// Hashtable.Add throws on a repeated key, so the wield slot names used below must differ
		// from each other and from these keys.
		ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable ();
		properties.Add ("mu", float.Parse(((string)data ["mu"]), CultureInfo.InvariantCulture));
		properties.Add ("sigma", float.Parse (((string)data ["sigma"]), CultureInfo.InvariantCulture));
		properties.Add ("rating", (int)SetupManager.rating);
		properties.Add ("mastery", (int)SetupManager.mastery);
		properties.Add ("multiplier", 0f);
		properties.Add ("weaponLevel", (int)SetupManager.data.itemCategories[0].equippedItem.level);
		// Categories 0–2 are keyed by the item's first wield slot and skipped if it has none;
		// categories 3–5 use fixed keys.
		for (int i = 0; i < 6; i++) {
			var equippedItem=SetupManager.data.itemCategories[i].equippedItem;
			switch (i) {
			case 0:
				if (equippedItem.wieldSlots.Count>0)
					properties.Add (equippedItem.wieldSlots[0], equippedItem.id);
				break;
			case 1:
				if (equippedItem.wieldSlots.Count>0)
					properties.Add (equippedItem.wieldSlots[0], equippedItem.id);
				break;
			case 2:
				if (equippedItem.wieldSlots.Count>0)
					properties.Add (equippedItem.wieldSlots[0], equippedItem.id);
				break;
			case 3:
				properties.Add ("cape", (string)SetupManager.data.itemCategories[i].equippedItemId);
				break;
			case 4:
				properties.Add ("skin", (string)SetupManager.data.itemCategories[i].equippedItemId);
				break;
			case 5:
				properties.Add ("victoryPose", (string)SetupManager.data.itemCategories[i].equippedItemId);
				break;
			}
		}

		PhotonNetwork.player.SetCustomProperties (properties, null, false);
	}
    protected void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
    }
    protected void OnCreatedRoom()
    {
    }
    protected void OnCustomAuthenticationFailed(string message)
    {
    }

	public void OnLevelWasLoaded(int level){
		if (level==4) {
            Analytics.CustomEvent("DuelStarted");
            PhotonNetwork.isMessageQueueRunning = true;
			Time.timeScale = 1;
			// Only the master client creates the shared DuelManager, and only if none exists yet.
			if (PhotonNetwork.isMasterClient && DuelManager.GetInstance()==null) {
				PhotonNetwork.InstantiateSceneObject ("Photon/DuelManager", Vector3.zero, Quaternion.Euler (Vector3.zero), 0, null);
			}
		}
	}
	void OnDestroy() {
        Disconnect();
	}
    void OnDisable()
    {
        Disconnect();
    }
    void OnApplicationPause()
	{
		Disconnect();
	}

	protected void OnPhotonCustomRoomPropertiesChanged (ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
		// players[0] is the local player, so team1Score goes to it when the local isTeam1 flag is
		// set and to players[1] otherwise; team2Score goes the other way round.
		bool isTeam1 = (bool)PhotonNetwork.player.customProperties["isTeam1"];
		if (isTeam1) {
			if (propertiesThatChanged.ContainsKey ("team1Score"))
				players [0].score = (int)propertiesThatChanged ["team1Score"];
			if (propertiesThatChanged.ContainsKey ("team2Score"))
				players [1].score  = (int)propertiesThatChanged ["team2Score"];
		} else {
			if (propertiesThatChanged.ContainsKey ("team1Score"))
				players [1].score = (int)propertiesThatChanged ["team1Score"];
			if (propertiesThatChanged.ContainsKey ("team2Score"))
				players [0].score  = (int)propertiesThatChanged ["team2Score"];
		}
	}
}
