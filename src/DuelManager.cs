/*
 * Runs a two-player Photon duel as a state machine: Initializing, WaitingForPlayers, Countdown,
 * Game, Dead, GameOver. Update polls the conditions for the current state, and ChangeState runs
 * each state's entry actions through onStateChange. Readiness is shared through the isReady player
 * property: the master starts the countdown by RPC, and both players use its network timestamp.
 * NPC waves are made by the master, broadcast by RPC, queued on every client and spawned when no
 * NPCs remain. Kill events from ObserverCenter add souls and score, and the score is written to
 * room properties under team1Score or team2Score.
 */
using System.Collections.Generic;
using UnityEngine;

public class DuelManager : MonoBehaviour {
    /// <summary>
    /// One NPC wave as the master broadcasts it: the wave description string and its spawn speed.
    /// </summary>
    public struct npcWaveInfo {
        public npcWaveInfo(string str, float spd) {
            waveSpeed = spd;
            waveString = str;
        }
        public string waveString;
        public float waveSpeed;
    }
    public enum State { Initializing, WaitingForPlayers, Countdown, Game, Dead, GameOver }
    public delegate void ChangeStateDelegate(State newState);
    /// <summary>
    /// Set in Awake, so the most recently woken DuelManager is the shared instance.
    /// </summary>
    public static DuelManager instance;
    public static double totalGameTime = 300;
    public string status;

    public PhotonView photonView;
    /// <summary>
    /// Photon timestamps taken from the RPCs, so every client measures from the same moment.
    /// </summary>
    public double countDownStartTime = 0;
    public double gameOverTime = 0;
    public int lastRoundResult = 0;

    void Awake() {
        instance = this;
    }

    public ChangeStateDelegate onStateChange;
    public int soulsCollected = 0;

    public static DuelManager GetInstance() {
        return instance;
    }

    // Use this for initialization
    public Queue<npcWaveInfo> npcWaveQueue;
    void Start() {
        soulsCollected = 0;
        npcWaveQueue = new Queue<npcWaveInfo>();
        // ChangeState is the handler added here, so onStateChange calls set currentState and run
        // that state's entry actions.
        onStateChange += ChangeState;
        currentState = State.Initializing;
        ObserverCenter.GetInstance().AddObserver("OnEnemyKilled", "OnEnemyKilledReceived", instance.gameObject);
        ObserverCenter.GetInstance().AddObserver("OnPlayerKilled", "OnPlayerKilledReceived", instance.gameObject);
    }

    // Update is called once per frame
    void Update() {
        switch (currentState) {
            case State.Initializing:
                // Waits until the local player exists before announcing readiness.
                if (CharacterController.player != null) {
                    onStateChange(State.WaitingForPlayers);
                }
                break;
            case State.WaitingForPlayers:

                #region checkForReady
                // Only the master starts the countdown. It needs at least two players in the room,
                // each with isReady set, and returning ends this frame's Update.
                if (PhotonNetwork.isMasterClient) {
                    int minCountCheck = 2;
                    if (PhotonNetwork.room.playerCount < minCountCheck) {
                        return;
                    }

                    foreach (PhotonPlayer player in PhotonNetwork.playerList) {
                        if ((bool)player.customProperties["isReady"] == false) {
                            return;
                        }
                    }
                    photonView.RPC("CountdownStart", PhotonTargets.All);
                }
                #endregion
                break;
            case State.Countdown:
                // Play starts three seconds after the countdown RPC's timestamp on the shared
                // Photon clock.
                if (PhotonNetwork.time > countDownStartTime + 3) {
                    onStateChange(State.Game);
                }
                break;
            case State.Game:
                //disconnect other
                bool checkReady = true;
                // The opponent counts as out when gone from the room or when it has cleared
                // isReady, which ChangeState does on entering Dead.
                if (PhotonNetwork.otherPlayers.Length == 0) {
                    checkReady = false;
                }
                else if ((bool)PhotonNetwork.otherPlayers[0].customProperties["isReady"] == false) {
                    checkReady = false;
                }

                // Index 0 is the local player and index 1 the opponent; with the opponent out, the
                // local run ends once the local player leads and no NPCs remain.
                if (checkReady == false && MatchmakingManager.instance.players[1].score < MatchmakingManager.instance.players[0].score && NpcManager.instance.GetNpcCount() == 0) {
                    onStateChange(State.Dead);
                }
                else if (NpcManager.instance.GetNpcCount() == 0) {

                    //is determined by only master client
                    if (npcWaveQueue.Count > 0) {
                        npcWaveInfo tempNpcWaveInfo = npcWaveQueue.Dequeue();
                        NpcManager.instance.speed = tempNpcWaveInfo.waveSpeed;
                        NpcManager.instance.SpawnNewWave(tempNpcWaveInfo.waveString);
                    }
                    else if (PhotonNetwork.isMasterClient) {
                        string npcWaveString = NpcManager.instance.CreateWaveString();
                        float npcWaveSpeed = NpcManager.instance.speed;
                        photonView.RPC("NewNpcWaveInfo", PhotonTargets.All, npcWaveString, npcWaveSpeed);
                    }
                }

                break;
            case State.Dead:

                //move to gameover state
                if (PhotonNetwork.isMasterClient || PhotonNetwork.otherPlayers.Length == 0) {
                    bool checkForDisconnect = true;
                    //disconnect other

                    if (PhotonNetwork.otherPlayers.Length == 0) {
                        checkForDisconnect = false;
                    }
                    else if ((bool)PhotonNetwork.otherPlayers[0].customProperties["isReady"] == false) {
                        checkForDisconnect = false;
                    }
                    if (checkForDisconnect == false) {
                        photonView.RPC("GameOver", PhotonTargets.All);
                    }
                }
                break;
            case State.GameOver:
                // Non-master clients disconnect at once; the master stays until the other player
                // has left.
                if (PhotonNetwork.connected) {
                    if (PhotonNetwork.isMasterClient == false) {
                        PhotonNetwork.Disconnect();
                    }
                    else if(PhotonNetwork.otherPlayers.Length == 0) {
                        PhotonNetwork.Disconnect();
                    }
                }
                break;
        }
    }

    public State currentState;
    public void ChangeState(State newState) {
        currentState = newState;
        switch (newState) {
            case State.WaitingForPlayers:
                NpcManager.instance.Pause();
                // Publishing isReady true is what the master's readiness check in Update waits
                // for.
                ExitGames.Client.Photon.Hashtable propsWaitingForPlayers = new ExitGames.Client.Photon.Hashtable();
                propsWaitingForPlayers.Add("isReady", true);
                PhotonNetwork.player.SetCustomProperties(propsWaitingForPlayers);
                break;
            case State.Countdown:
                SetOpponentData();
                break;
            case State.Game:
                // Both ability cooldowns start counting from the moment play begins.
                CharacterController.player.slowTimeProcTime = CharacterController.player.slowTimeCooldown + Time.time;
                CharacterController.player.lightningProcTime = CharacterController.player.lightningCooldown + Time.time;
                InputManager.instance.gameObject.SetActive(true);
                
                break;
            case State.Dead:
                // A dying master hands the master role to the opponent, so the surviving player
                // decides when the match ends.
                if(PhotonNetwork.isMasterClient && PhotonNetwork.otherPlayers.Length > 0) {
                    PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);
                }
                InputManager.instance.gameObject.SetActive(false);
                ExitGames.Client.Photon.Hashtable deadProps = new ExitGames.Client.Photon.Hashtable();
                deadProps.Add("isReady", false);
                PhotonNetwork.player.SetCustomProperties(deadProps);
           
                break;
            case State.GameOver:
                InputManager.instance.gameObject.SetActive(false);
                if (PhotonNetwork.isMasterClient ) {
                    ExitGames.Client.Photon.Hashtable allPlayersDead = new ExitGames.Client.Photon.Hashtable();
                    // players[0] is written under this player's team key and players[1] under the
                    // other team's key.
                    if ((bool)PhotonNetwork.player.customProperties["isTeam1"]) {
                        allPlayersDead.Add("team1Score", MatchmakingManager.instance.players[0].score);
                        allPlayersDead.Add("team2Score", MatchmakingManager.instance.players[1].score);
                    }
                    else {
                        allPlayersDead.Add("team1Score", MatchmakingManager.instance.players[1].score);
                        allPlayersDead.Add("team2Score", MatchmakingManager.instance.players[0].score);
                    }
                    PhotonNetwork.room.SetCustomProperties(allPlayersDead, null, true);
                }
                break;
        }
    }


    #region photonRPC
    [PunRPC]
    public void CountdownStart(PhotonMessageInfo info) {
        onStateChange(State.Countdown);
        countDownStartTime = info.timestamp;
    }
    [PunRPC]
    public void GameOver(PhotonMessageInfo info) {
        onStateChange(State.GameOver);
        gameOverTime = info.timestamp;
    }

    [PunRPC]
    public void NewNpcWaveInfo(string npcWaveString, float npcWaveSpeed) {
        npcWaveQueue.Enqueue(new npcWaveInfo(npcWaveString, npcWaveSpeed));
    }
    #endregion

    #region observer

    /// <summary>
    /// Souls are soul times stat 1 of the equipped weapon, raised by numberOfWaves/200 capped at
    /// 50%. Soul 2 and stat 3 at 50 waves give 6 × 1.25 = 7.5, truncated to 7; from 100 waves on
    /// the factor stays 1.5.
    /// </summary>
    void OnEnemyKilledReceived(EnemyKillInfo enemyKillInfo) {
        int bonus = SetupManager.items[(string)SetupManager.data.itemCategories[0].equippedItemId].GetStat(1);
        int addition = enemyKillInfo.soul * bonus;

        float percentageIncreaseValue = NpcManager.instance.numberOfWaves / 200f;
        if (percentageIncreaseValue > 0.5f) {
            percentageIncreaseValue = 0.5f;
        }
        percentageIncreaseValue += 1;
        addition = (int)(addition * percentageIncreaseValue);

        soulsCollected += addition;
        int scoreToAdd = (int)enemyKillInfo.score;

        // A non-zero multiplier published by the opponent replaces the plain kill score: score 10
        // with multiplier 1.5 adds 15.
        if (PhotonNetwork.otherPlayers.Length > 0 && PhotonNetwork.otherPlayers[0].customProperties.ContainsKey("multiplier"))
            if ((float)PhotonNetwork.otherPlayers[0].customProperties["multiplier"] != 0) {
                scoreToAdd = (int)((float)PhotonNetwork.otherPlayers[0].customProperties["multiplier"] * enemyKillInfo.score);
            }

        MatchmakingManager.instance.players[0].score += scoreToAdd;

        ExitGames.Client.Photon.Hashtable playerScoreData = new ExitGames.Client.Photon.Hashtable();
        if ((bool)PhotonNetwork.player.customProperties["isTeam1"]) {
            playerScoreData.Add("team1Score", MatchmakingManager.instance.players[0].score);
        }
        else {
            playerScoreData.Add("team2Score", MatchmakingManager.instance.players[0].score);
        }
        PhotonNetwork.room.SetCustomProperties(playerScoreData);
    }

    public void OnPlayerKilledReceived(int playerId) {
        // Any player-killed event ends the local run; playerId is not checked.
        onStateChange(State.Dead);
    }
    #endregion

    /// <summary>
    /// Fills players[1] from the opponent's Photon properties; rating, mu and sigma must be present
    /// with matching types.
    /// </summary>
    private void SetOpponentData() {

        DuelPlayer opponent = new DuelPlayer(
            PhotonNetwork.otherPlayers[0].name,
            (int)PhotonNetwork.otherPlayers[0].customProperties["rating"],
            (float)PhotonNetwork.otherPlayers[0].customProperties["mu"],
            (float)PhotonNetwork.otherPlayers[0].customProperties["sigma"],
            PhotonNetwork.otherPlayers[0].customProperties);

        try {
            // NPC difficulty only ever rises to the opponent's mastery; a missing or mistyped
            // mastery is swallowed and difficulty is left as it was.
            int opponentMastery = (int)PhotonNetwork.otherPlayers[0].customProperties["mastery"];
            if (opponentMastery > (int)SetupManager.mastery) {
                NpcManager.instance.SetDifficulty(opponentMastery);
            }
        }
        catch { }
        MatchmakingManager.instance.players[1] = opponent;
    }

    public void Disconnect() {
        PhotonNetwork.Disconnect();
    }

    protected void OnApplicationQuit() {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Going to the background leaves the match and loads scene 0; resuming does nothing.
    /// </summary>
    protected void OnApplicationPause(bool paused) {
        if (!paused)
            return;
        PhotonNetwork.Disconnect();
        SceneLoader.instance.LoadScene(0);
    }
}
