/*
 * Drives the two-player duel HUD and its end-of-match screen. Update waits for
 * DuelManager.instance to exist, then subscribes ChangeState to its onStateChange event. Each
 * frame it polls the current state to refresh the countdown and scores, fade the canvas group, and
 * start a delayed return to scene 0 when Photon reports no other player. On GameOver, ChangeState
 * runs ShowScores at once, which settles jade and TrueSkill ratings, and schedules EndGame a
 * second later to dress both characters, play poses and open the end-game popup. Index 0 of every
 * paired array is the local player and index 1 the opponent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Moserware.Skills;
using Spine.Unity;
using Moserware.Skills.TrueSkill;

public class DuelHud : MonoBehaviour {
    public Text[] names;
    public Text[] scores;
    public Text[] ratings;
    public Text[] multipliers;

    public Text[] endGameJade;
    public Text[] endGameScore;
    public Text[] endGameName;
    public Text endGameWinOrLose;
    public Text endGameRating;
    public Text soulsCollectedText;
    public Image rankContainerImage;
    public Image rankArrowImage;
    public Image[] playerScoreContainerImages;

    public Sprite rankContainerWin;
    public Sprite rankContainerLose;
    public Sprite rankContainerDraw;
    public Sprite scoreContainerWin;
    public Sprite scoreContainerLose;
    public Sprite arrowWin;
    public Sprite arrowLose;

    public PopUp endgamePopup;

    public Dresser[] dressers;
    public bool gameEnded;

    public SkeletonAnimation[] playerShowcaseAnimations;

    public GameObject offerWallPanel;
    public GameObject videoPanel;
    public GameObject loadingObject;

    /// <summary>
    /// Stops DelayedPlayerNotFound from being scheduled more than once while a no-opponent check is
    /// pending. It is cleared when that check finds an opponent, or when the Game state begins.
    /// </summary>
    public bool exiting;
    /// <summary>
    /// Becomes true once DuelManager.instance exists and ChangeState is subscribed, so the
    /// subscription happens a single time.
    /// </summary>
    public bool initialized;

    public CanvasGroup canvasGroup;
    /// <summary>
    /// Hides input and both dressers until the match ends. It then fills the local row from the
    /// social user name and the saved rating and mastery. The opponent row keeps a "-" multiplier
    /// until ChangeState reads the opponent's properties at Countdown.
    /// </summary>
    private void Start () {
        InputManager.instance.gameObject.SetActive(false);
        dressers[0].gameObject.SetActive(false);
        dressers[1].gameObject.SetActive(false);
        scores[0].text = "0";
        scores[1].text = "0";
        for (int i = 0; i < 2; i++) {
            names[i].text = string.Empty;
            scores[i].text = string.Empty;
            ratings[i].text = string.Empty;
            multipliers[i].text = "-";
            names[0].text = Social.localUser.userName;
            ratings[0].text = SetupManager.rating.ToString();
            multipliers[0].text = SetupManager.mastery.ToString();
        }
    }

    public Text countdownText;
    private void Update() {
        if(!initialized) {
            if (DuelManager.instance != null) {
                initialized = true;
                DuelManager.instance.onStateChange += ChangeState;
            }
        }
        if(initialized) {
            // Target opacity: the HUD fades out during Game and stays visible in every other
            // state, since those leave it at 1.
            float alpha = 1;
            switch(DuelManager.instance.currentState) {
                case DuelManager.State.Initializing:
                    // With no opponent in the room, a five-second grace period starts.
                    // DelayedPlayerNotFound rechecks before leaving, so a player who joins late
                    // cancels the exit.
                    if (PhotonNetwork.otherPlayers.Length == 0 && !exiting) {
                        exiting = true;
                        Invoke("DelayedPlayerNotFound", 5f);
                    }
                    break;
                case DuelManager.State.WaitingForPlayers:
                    if (PhotonNetwork.otherPlayers.Length == 0 && !exiting) {
                        exiting = true;
                        Invoke("DelayedPlayerNotFound", 5f);
                    }
                    break;
                case DuelManager.State.Countdown:
                    // If the opponent leaves mid-countdown, the match is forced to GameOver
                    // through the same event ChangeState listens to. The connected check limits
                    // this to while the client is still connected.
                    if (PhotonNetwork.otherPlayers.Length == 0 && PhotonNetwork.connected) {
                        DuelManager.instance.onStateChange(DuelManager.State.GameOver);
                        PhotonNetwork.Disconnect();
                    }
                    // Seconds since the shared Photon start time, truncated: at 0.4 s the text
                    // reads 3, at 2.7 s it reads 1, and from 3.0 s it reads 0.
                    double countDown = PhotonNetwork.time - DuelManager.instance.countDownStartTime;
                    int counter = 3 - (int)countDown;
                    countdownText.text = counter.ToString();
                    break;
                case DuelManager.State.Game:
                    scores[0].text = MatchmakingManager.instance.players[0].score.ToString();
                    scores[1].text = MatchmakingManager.instance.players[1].score.ToString();
                    alpha = 0;
                    break;
                case DuelManager.State.Dead:
                    // While dead, only the opponent's score keeps updating.
                    scores[1].text = MatchmakingManager.instance.players[1].score.ToString();
                    alpha = 1;
                    break;
                case DuelManager.State.GameOver:
                    break;
                default:
                    if(PhotonNetwork.otherPlayers.Length == 0 && !exiting) {
                        exiting = true;
                        Invoke("DelayedPlayerNotFound", 5f);
                    }
                    break;
            }
            // Moving to the last sibling every frame keeps the HUD drawn above the other UI under
            // the same parent.
            transform.SetAsLastSibling();
            // Steps opacity toward the target by 2 per second, so a full fade from 1 to 0 takes
            // half a second.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, alpha, Time.deltaTime * 2);
        }
        else {
            // Before DuelManager exists, the same no-opponent grace check still runs.
            if(PhotonNetwork.otherPlayers.Length == 0 && !exiting) {
                exiting = true;
                Invoke("DelayedPlayerNotFound", 5f);
            }
        }
    }
    /// <summary>
    /// Runs through Invoke after the grace period. It leaves only if the room is still empty;
    /// otherwise it clears exiting so Update can arm the check again.
    /// </summary>
    public void DelayedPlayerNotFound() {
        if(PhotonNetwork.otherPlayers.Length == 0) {
            PhotonNetwork.Disconnect();
            SceneLoader.instance.LoadScene(0);
        }
        else {
            exiting = false;
        }
    }
    public void ChangeState(DuelManager.State newState) {
        switch(newState) {
            case DuelManager.State.WaitingForPlayers:
                countdownText.text = string.Empty;
                break;
            case DuelManager.State.Countdown:
                // Assumes one opponent whose rating custom property is an int. A missing or
                // non-int mastery is swallowed by the empty catch, leaving the "-" set in Start.
                names[1].text = PhotonNetwork.otherPlayers[0].name;
                ratings[1].text = ((int)PhotonNetwork.otherPlayers[0].customProperties["rating"]).ToString();
                try {
                    multipliers[1].text = ((int)PhotonNetwork.otherPlayers[0].customProperties["mastery"]).ToString();
                } catch { }
                break;
            case DuelManager.State.Game:
                // Clears the flag that the earlier waiting states may have set.
                exiting = false;
                countdownText.text = "FIGHT";
                break;
            case DuelManager.State.Dead:
                countdownText.text = string.Empty;
                break;
            case DuelManager.State.GameOver:
                countdownText.text = string.Empty;
                // Scores and ratings are settled immediately, and EndGame follows one second later
                // through Invoke.
                ShowScores();
                Invoke("EndGame", 1);
                break;    
        }
    }

    /// <summary>
    /// Decides win, draw or loss from the two scores and awards jade: 2 each on a draw, otherwise 5
    /// to the winner and 0 to the loser. Only the local share is credited through EconomyManager.
    /// On a draw, the per-player score container sprites are left as they were.
    /// </summary>
    public void ShowScores() {
        int localScore = MatchmakingManager.instance.players[0].score;
        int opponentScore = MatchmakingManager.instance.players[1].score;
        
        int[] jade = new int[2];
        if (localScore == opponentScore) {
            endGameWinOrLose.text = Translator.TranslateText("draw");
            jade[0] = 2;
            jade[1] = 2;
            rankContainerImage.sprite = rankContainerDraw;
        }
        else if(localScore > opponentScore) {
            endGameWinOrLose.text = Translator.TranslateText("youWin");
            playerScoreContainerImages[0].sprite = scoreContainerWin;
            playerScoreContainerImages[1].sprite = scoreContainerLose;

            jade[0] = 5;
            rankContainerImage.sprite = rankContainerWin;
        }
        else {
            endGameWinOrLose.text = Translator.TranslateText("youLose");
            playerScoreContainerImages[0].sprite = scoreContainerLose;
            playerScoreContainerImages[1].sprite = scoreContainerWin;

            jade[1] = 5;
            rankContainerImage.sprite = rankContainerLose;
        }
        if (jade[0] > 0) {
            EconomyManager.GetInstance().GainJade(jade[0]);
        }
        endGameJade[0].text = jade[0].ToString();
        endGameJade[1].text = jade[1].ToString();

        endGameScore[0].text = localScore.ToString();
        endGameScore[1].text = opponentScore.ToString();

        endGameName[0].text = MatchmakingManager.instance.players[0].name;
        endGameName[1].text = MatchmakingManager.instance.players[1].name;

        // UpdateRatings must run before SetupManager.rating is overwritten below, because it
        // compares the saved rating with the new one to colour the text and pick the arrow. On a
        // 0-0 result it changes nothing, so the players' existing ratings are shown and saved.
        UpdateRatings();
        ratings[0].text = MatchmakingManager.instance.players[0].rating.ToString();
        ratings[1].text = MatchmakingManager.instance.players[1].rating.ToString();
        SetupManager.rating = MatchmakingManager.instance.players[0].rating;
        endGameRating.text = ratings[0].text;
        SetupManager.SaveRating();
    }

    /// <summary>
    /// Shows an interstitial ad and reports the duel to HttpManager. It then rebuilds both showcase
    /// characters: the local one from its saved outfit, and the opponent from the Photon properties
    /// held in its hashTable.
    /// </summary>
    public void EndGame() {
        // Show interstitial after ending the duel
        ZaldatoAds.getInstance().showInterstitial(ZALDATOBannerSpace.DUEL_OVER);

        HttpManager.instance.SendDuelWin();
        dressers[0].gameObject.SetActive(true);
        dressers[1].gameObject.SetActive(true);
        gameEnded = true;
        dressers[1].UndressAll();
        dressers[0].DressAll();
        // The equipped item id of category 5 is used directly as the winner's Spine animation
        // name.
        string localVictoryPose = (string)SetupManager.data.itemCategories[5].equippedItemId;      
        string opponentVictoryPose = string.Empty;

        // Read before the loop because every generic item dressed below needs it, whatever order
        // the hashtable yields its entries in.
        int weaponLevel = (int)MatchmakingManager.instance.players[1].hashTable["weaponLevel"];

        //** OPPONENT SETUP **//
        foreach (System.Collections.DictionaryEntry item in MatchmakingManager.instance.players[1].hashTable) {
            // cape, skin and victoryPose map to lookups in SetupManager.items, and the listed
            // rating, state and team keys are skipped. Any other key is treated as an item slot
            // with a string id. Entries whose cast or dressing throws are ignored.
            switch ((string)item.Key) {
                case "cape":
                    dressers[1].ToggleCloak(true, SetupManager.items[(string)item.Value]);
                    break;
                case "skin":
                    dressers[1].ToggleSkin(true, SetupManager.items[(string)item.Value]);
                    break;
                case "victoryPose":
                    opponentVictoryPose = SetupManager.items[(string)item.Value].id;
                    break;
                case "weaponLevel":
                    break;
                case "mu":
                    break;
                case "sigma":
                    break;
                case "multiplier":
                    break;
                case "rating":
                    break;
                case "isReady":
                    break;
                case "isDead":
                    break;
                case "isTeam1":
                    break;
                default:
                    try {
                        string value = (string)item.Value;
                        dressers[1].DressItem((string)item.Key, value, weaponLevel);
                    }
                    catch { }
                    break;
            }
        }


        // The loser plays DefeatPose0 unless the winner's pose is VictoryPose5, which pairs with
        // DefeatPose1. A draw starts no pose coroutines.
        string loserAnimId = "DefeatPose0"; //Keeping this outside
        //** DUEL WON LOST SETUP **/
        if(MatchmakingManager.instance.players[0].score > MatchmakingManager.instance.players[1].score) {
            //You won
            StartCoroutine(PlayVictoryPose(0, localVictoryPose));
            if (localVictoryPose == "VictoryPose5") {
                loserAnimId = "DefeatPose1";
            }
            StartCoroutine(PlayVictoryPose(1, loserAnimId));
        }
        else if(MatchmakingManager.instance.players[0].score < MatchmakingManager.instance.players[1].score) {
            //You lose
            StartCoroutine(PlayVictoryPose(1, opponentVictoryPose));
            if (opponentVictoryPose == "VictoryPose5") {
                loserAnimId = "DefeatPose1";
            }
            StartCoroutine(PlayVictoryPose(0, loserAnimId));
        }

        soulsCollectedText.text = "+" + DuelManager.instance.soulsCollected;

        // Starts on the video panel; DoubleJadeButton later swaps it for the offer wall.
        offerWallPanel.SetActive(false);
        videoPanel.SetActive(true);

        if (SetupManager.DidWinReward()) {
            GotRewardPopup.instance.SetReward(false, 101, 0);
            GotRewardPopup.instance.Open();
        }
        endgamePopup.Open();
    }

    /// <summary>
    /// Waits four seconds, then clears all Spine tracks, removes and hides the weapon, and plays
    /// the animation on track 0. The animation loops unless repeat is false.
    /// </summary>
    private IEnumerator PlayVictoryPose(int playerNo, string animationId, bool repeat = true) {
        yield return new WaitForSeconds(4);
        playerShowcaseAnimations[playerNo].state.ClearTracks();
        dressers[playerNo].UndressWeapon();
        playerShowcaseAnimations[playerNo].state.SetAnimation(0, animationId, repeat);
        dressers[playerNo].SetWeaponVisible(false);
    }

    /// <summary>
    /// Feeds both players' mu and sigma into a two-team TrueSkill calculation, where a lower rank
    /// number means a better place. Ranks 1,2 mean the local team won, 2,1 that it lost, and 1,1 a
    /// draw. The result is reported to SetupManager as 1, -1 or 0. A 0-0 score returns early, with
    /// no rating change and no result recorded.
    /// </summary>
    private void UpdateRatings() {
        if (MatchmakingManager.instance.players[0].score == 0 && MatchmakingManager.instance.players[1].score == 0)
            return;

        Player p1 = new Player(string.Empty, 0, new Moserware.Skills.Rating(MatchmakingManager.instance.players[0].mu, MatchmakingManager.instance.players[0].sigma));
        Player p2 = new Player(string.Empty, 0, new Moserware.Skills.Rating(MatchmakingManager.instance.players[1].mu, MatchmakingManager.instance.players[1].sigma));

        var team1 = new Team(p1);
        var team2 = new Team(p2);
        var teams = Teams.Concat(team1, team2);

        var teamsCalculator = new TwoTeamTrueSkillCalculator();

        IDictionary<Player, Rating> newRatings = null;

        if (MatchmakingManager.instance.players[0].score > MatchmakingManager.instance.players[1].score) {
            newRatings = teamsCalculator.CalculateNewRatings(GameInfo.DefaultGameInfo, teams, 1, 2);
            SetupManager.DuelResult(1);
        }
        else if(MatchmakingManager.instance.players[0].score < MatchmakingManager.instance.players[1].score) {
            newRatings = teamsCalculator.CalculateNewRatings(GameInfo.DefaultGameInfo, teams, 2, 1);
            SetupManager.DuelResult(-1);
        }
        else {
            newRatings = teamsCalculator.CalculateNewRatings(GameInfo.DefaultGameInfo, teams, 1, 1);
            SetupManager.DuelResult(0);
        }
        
        
        // Shown rating is mean minus three deviations, scaled by 40 and offset by 1000. Mean 25
        // and deviation 25/3 give 1000 + 0 * 40 = 1000. Mean 27 and deviation 6 give 1000 + 9 * 40
        // = 1360. The cast truncates toward zero.
        MatchmakingManager.instance.players[0].rating = (int)(1000f + (newRatings[p1].Mean - 3 * newRatings[p1].StandardDeviation) * 40);
        MatchmakingManager.instance.players[1].rating = (int)(1000f + (newRatings[p2].Mean - 3 * newRatings[p2].StandardDeviation) * 40);
        // SetupManager.rating still holds the pre-duel value here. A drop shows red with
        // arrowLose, a gain shows green with arrowWin, and no change hides the arrow.
        if ((int)SetupManager.rating == MatchmakingManager.instance.players[0].rating) {
            endGameRating.color = Color.white;
            rankArrowImage.gameObject.SetActive(false);
        }
        else if((int)SetupManager.rating > MatchmakingManager.instance.players[0].rating) {
            endGameRating.color = Color.red;
            rankArrowImage.sprite = arrowLose;
            rankArrowImage.gameObject.SetActive(true);
        }
        else {
            endGameRating.color = Color.green;
            rankArrowImage.sprite = arrowWin;
            rankArrowImage.gameObject.SetActive(true);
        }
    }

    public void ItemsButtonClicked() {
        SceneLoader.instance.LoadScene(1);
    }

    public void PacksButtonClicked() {
        SceneLoader.instance.LoadScene(4);
    }

    /// <summary>
    /// Records this duel's souls in SetupManager.doubledSoulAmount before the rewarded video
    /// starts, and swaps the video panel for the offer wall.
    /// </summary>
    public void DoubleJadeButton() {
        SetupManager.doubledSoulAmount = DuelManager.instance.soulsCollected;
        offerWallPanel.SetActive(true);
        videoPanel.SetActive(false);
        AdManager.instance.ShowRewardedVideo();
    }

    /// <summary>
    /// Signs in through Social first if needed; the loading indicator is hidden when authentication
    /// answers, and a failure stops there. After sign-in, both paths sync the stored social id,
    /// send any pending high score and zero it, authenticate HttpManager and load scene 5.
    /// </summary>
    public void RankingsClicked(bool showDaily) {
        loadingObject.SetActive(true);
        if (!Social.localUser.authenticated) {
            Social.localUser.Authenticate((bool success) => {
                loadingObject.SetActive(false);
                if (success) {
                    if (SetupManager.socialId != Social.localUser.id) {
                        SetupManager.UpdateSocialId(Social.localUser.id);
                    }
                    if (SetupManager.tempHighScore > 0) {
                        HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                        SetupManager.tempHighScore = 0;
                    }
                    HttpManager.instance.Authenticate();
                    SceneLoader.instance.LoadScene(5);
                }
            });
        }
        else {
            if (SetupManager.socialId != Social.localUser.id) {
                SetupManager.UpdateSocialId(Social.localUser.id);
            }
            if (SetupManager.tempHighScore > 0) {
                HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                SetupManager.tempHighScore = 0;
            }
            HttpManager.instance.Authenticate();
            SceneLoader.instance.LoadScene(5);
        }
    }
}
