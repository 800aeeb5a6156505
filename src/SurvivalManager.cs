/*
 * Runs one survival session. It tallies souls and score from enemy kills, shows which stones the
 * player owns before the run starts, and ends the run on player death. Start disables input, opens
 * the HUD, registers for the OnEnemyKilled and OnPlayerKilled messages and opens the buff bar;
 * CloseBuffBar and then InputOn resume play after a delay. StoneUsed consumes a stone and sets the
 * flags that OnEnemyKilledReceived reads. GameOver saves and reports the score, and GameOverScreen
 * follows two seconds later with the ad, the achievements and the result popup.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using UnityEngine.UI;

public class SurvivalManager : MonoBehaviour
{
    /// <summary>
    /// Display value eased toward soulsGained each frame in Update, so the counter rolls up instead
    /// of jumping.
    /// </summary>
    public int soulsGainedVisual;
    public ObscuredInt soulsGained;
    public ObscuredInt score;
    public ObscuredInt enemyKilled;
    public Text soulsGainedText,scoreText;
    public PopUp gameOverPopUp;
    public PopUp hudPopUp;
    public SettingsMenu settingsPop;
    public PopUp soulStonePop;
    public PopUp progressStonePop;
    public PopUp scoreStonePop;
    public bool scoreStoneUsed,soulStoneUsed;
    public static SurvivalManager instance;

    public PopUp buffBar;
    public GameObject[] buffs;
    public GameObject loadingObject;

    void Awake()
    {
        // Removes any DuelManager still alive. instance is overwritten without a duplicate check,
        // so the newest SurvivalManager wins.
        if (DuelManager.instance != null)
            Destroy(DuelManager.instance.gameObject);

        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        NpcManager.instance.isSurvival = true;

        // Pack slots 4, 1 and 0 hold the progress, score and soul stones. Owning any of them gives
        // the player 3.5 seconds to pick one; otherwise play resumes after 1 second.
        if (SetupManager.data.packItems[4].amount > 0 || SetupManager.data.packItems[1].amount > 0 || SetupManager.data.packItems[0].amount > 0)
        {
            Invoke("CloseBuffBar", 3.5f);
        }
        else
        {
            Invoke("CloseBuffBar", 1f);
        }

        InputManager.instance.gameObject.SetActive(false);

        soulStoneUsed = scoreStoneUsed = false;
        hudPopUp.Open();
        soulsGainedText.text = "0";
        scoreText.text = "0";

        ObserverCenter.GetInstance().AddObserver("OnEnemyKilled", "OnEnemyKilledReceived", this.gameObject);
        ObserverCenter.GetInstance().AddObserver("OnPlayerKilled", "OnPlayerKilledReceived", this.gameObject);
        if (SetupManager.data.packItems[4].amount > 0 || SetupManager.data.packItems[1].amount > 0 || SetupManager.data.packItems[0].amount > 0)
        {
            buffBar.Open();
            if (SetupManager.data.packItems[4].amount > 0)
                buffs[0].SetActive(true);
            else
                buffs[0].SetActive(false);

            if (SetupManager.data.packItems[1].amount > 0)
                buffs[1].SetActive(true);
            else
                buffs[1].SetActive(false);

            if (SetupManager.data.packItems[0].amount > 0)
                buffs[2].SetActive(true);
            else
                buffs[2].SetActive(false);
        }
    }

    void CloseBuffBar()
    {
        Invoke("InputOn", 0.05f);

        // Both abilities start on full cooldown from the moment play resumes, so neither can fire
        // right away.
        CharacterController.player.slowTimeProcTime = CharacterController.player.slowTimeCooldown + Time.time;
        CharacterController.player.lightningProcTime = CharacterController.player.lightningCooldown + Time.time;

        if (buffBar.isOpen)
            buffBar.Close();
    }

    void InputOn()
    {
        NpcManager.instance.Continue();
        InputManager.instance.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // A tap in the top-right area opens settings. On a 1300-pixel-wide screen the tap must
        // land beyond x 1000, and likewise above 1/1.3 of the height.
        if (Input.GetMouseButtonDown(0) && Input.mousePosition.x > Screen.width / 1.3f && Input.mousePosition.y > Screen.height / 1.3f)
        {
            if (settingsPop.enabled)
                settingsPop.Open();
        }

        if (soulsGainedVisual != soulsGained)
        {
            // Lerp closes about 3 times deltaTime of the gap per frame, and Ceil rounds up, so a
            // rising counter gains at least 1 each frame. From 0 toward 100 with deltaTime 0.016,
            // the next frame shows 5.
            soulsGainedVisual = (int)Mathf.Ceil(Mathf.Lerp(soulsGainedVisual, soulsGained, Time.deltaTime * 3));

            soulsGainedText.text = ToolManager.instance.SetNumberFormat(soulsGainedVisual);
            scoreText.text = ToolManager.instance.SetNumberFormat(score);
        }
    }

    public void StoneUsed(int no)
    {
        if(no == 0)
        {
            // Each choice spends one stone from its pack slot: 0 is the progress stone, 1 the
            // score stone and any other value the soul stone.
            SetupManager.data.packItems[4].Use(1);
            NpcManager.instance.UseProgressStone();
            ShowProgressStone();
        }
        else if (no == 1)
        {
            SetupManager.data.packItems[1].Use(1);
            scoreStoneUsed = true;
            ShowScoreStone();
        }
        else
        {
            SetupManager.data.packItems[0].Use(1);
            soulStoneUsed = true;
            ShowSoulStone();
        }

        buffBar.Close();
    }

    void OnEnemyKilledReceived(EnemyKillInfo enemyKillInfo)
    {
        // The multiplier is 1 plus stat 1 of the equipped category-0 item, so a stat of 0 leaves
        // souls unchanged.
        int bonusSoulMul = 1+SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(1);

        int soulGained = enemyKillInfo.soul * bonusSoulMul;

        if (soulStoneUsed)
            soulGained *= 2;

        // The wave bonus grows 0.5% per wave and caps at 50% from wave 100. For example, 10 souls
        // with multiplier 2 and the soul stone give 40, and at 50 waves 40 × 1.25 = 50.
        float bonus = NpcManager.instance.numberOfWaves/ 200f;

        if (bonus > 0.5f)
            bonus = 0.5f;

        soulGained = (int)(soulGained * (bonus+1));

        // Adds the amount GainSoul returns rather than soulGained itself, so the session total
        // uses what EconomyManager reports.
        soulsGained = soulsGained + EconomyManager.GetInstance().GainSoul(soulGained);

        // Kill score is weighted 10 with the score stone and 8 without.
        if (scoreStoneUsed)
            score = score + (int)(enemyKillInfo.score * 10);
        else
            score = score + (int)(enemyKillInfo.score * 8);

        enemyKilled++;
    }

    public void CheckScoreAchievements()
    {
        // Scans from the last achievement down, completes only the first whose amount is below the
        // score, then stops, so at most one achievement is completed per call.
        for (int i = SetupManager.data.achievementCategories[0].achievements.Count - 1; i >= 0; i--)
        {
            if (SetupManager.data.achievementCategories[0].achievements[i].amount < score)
            {
                SetupManager.data.achievementCategories[0].achievements[i].Complete();
                break;
            }
        }
    }

    public void OnPlayerKilledReceived(int playerId)
    {
        GameOver();
    }

    public void GameOver()
    {
        settingsPop.enabled = false;
        // Speed 0 halts NpcManager, and disabling settingsPop blocks the corner tap in Update.
        NpcManager.instance.speed = 0;

        EconomyManager.GetInstance().SaveSouls();

        Invoke("GameOverScreen", 2.0f);

        SetupManager.UpdateMastery(NpcManager.instance.numberOfWaves);

        SetupManager.lastScore = score;
        // Signed-in players upload the score and track a daily best. Otherwise the best is held in
        // tempHighScore until RankingsClicked uploads it after sign-in.
        if (SetupManager.socialId != null)
        {
            HttpManager.instance.SendNewScore(score);

            if (score > SetupManager.dailyHighScore)
            {
                SetupManager.dailyHighScore = score;
            }
        }
        else
        {
            if (score > SetupManager.tempHighScore)
            {
                SetupManager.tempHighScore = score;
            }
        }
    }

    public void GameOverScreen()
    {
        ImoAds.getInstance().showInterstitial(2);

        CheckScoreAchievements();

        hudPopUp.Close();
        gameOverPopUp.Open();
    }

    public void ItemsClicked()
    {
        TNCPManager.Hide();
        SceneLoader.instance.LoadScene(1);
    }

    public void PacksClicked()
    {
        TNCPManager.Hide();
        SceneLoader.instance.LoadScene(4);
    }

    public void BackToMainMenu()
    {
        TNCPManager.Hide();
        SceneLoader.instance.LoadScene(0);
    }

    public void SurvivalClicked()
    {
        TNCPManager.Hide();
        SceneLoader.instance.LoadScene(2);
    }

    public void RankingsClicked(bool showDaily)
    {
        loadingObject.SetActive(true);
        // When not signed in, it authenticates first and continues in the callback; on failure
        // only the loading indicator is hidden.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) => {
                loadingObject.SetActive(false);

                if (success)
                {
                    if (SetupManager.socialId != Social.localUser.id)
                    {
                        SetupManager.UpdateSocialId(Social.localUser.id);
                    }

                    if(SetupManager.tempHighScore > 0)
                    {
                        HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                        SetupManager.tempHighScore = 0;                        
                    }

                    HttpManager.instance.Authenticate();
                    SceneLoader.instance.LoadScene(5);
                }
            });

            return;
        }

        if (SetupManager.socialId != Social.localUser.id)
        {
            SetupManager.UpdateSocialId(Social.localUser.id);
        }

        if (SetupManager.tempHighScore > 0)
        {
            HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
            SetupManager.tempHighScore = 0;
        }

        HttpManager.instance.Authenticate();
        SceneLoader.instance.LoadScene(5);
    }

    public void ShowProgressStone()
    {
        // Each stone popup stays open for 2 seconds before its Hide method closes it.
        progressStonePop.Open();
        Invoke("HideProgressStone", 2);
    }

    public void HideProgressStone()
    {
        progressStonePop.Close();
    }

    public void ShowScoreStone()
    {
        scoreStonePop.Open();
        Invoke("HideScoreStone", 2);
    }
    public void HideScoreStone()
    {
        scoreStonePop.Close();
    }

    public void ShowSoulStone()
    {
        soulStonePop.Open();
        Invoke("HideSoulStone", 2);
    }

    public void HideSoulStone()
    {
        soulStonePop.Close();
    }

    protected void OnApplicationPause()
    {
        // Opens settings when the app pauses unless the player is already dead.
        if(CharacterController.player.state != CharacterController.States.Dead)
            settingsPop.Open();
    }
}
