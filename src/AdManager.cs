/*
 * Counts game overs across scenes in a persistent singleton and plays an interstitial video on
 * every fifth one. It also pays out doubled souls when a rewarded video finishes.
 * ShowRewardedVideo gives HandleRewardedShowResult to Unity Ads as the callback. That callback
 * reads the pending amount from SetupManager.doubledSoulAmount and credits it through
 * EconomyManager.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class AdManager : MonoBehaviour
{
    public static AdManager instance;
    /// <summary>
    /// Shared by all instances. It starts at 0 on each launch, except the very first, where Awake
    /// sets it to 2.
    /// </summary>
    static int gameOverCount;
    void Awake()
    {
        if(PlayerPrefs.GetInt("FirstAdShown",0) == 0)
        {
            PlayerPrefs.SetInt("FirstAdShown", 1);
            // With the count at 2, the first interstitial after install comes after three game
            // overs instead of five.
            gameOverCount = 2;
        }

        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Gameover()
    {
        gameOverCount++;
        if (gameOverCount >= 5)
        {
            gameOverCount = 0;
            ShowNormalVideo();
        }
    }

    public bool IsAdAvailable()
    {
        return Advertisement.IsReady();
    }

    public void ShowRewardedVideo()
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleRewardedShowResult;
        Advertisement.Show(options);
    }

    public void ShowNormalVideo()
    {
        Advertisement.Show("normal");
    }
    private void HandleRewardedShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (SetupManager.doubledSoulAmount > 0)
                {
                    EconomyManager.GetInstance().GainSoul(SetupManager.doubledSoulAmount);
                    EconomyManager.GetInstance().SaveSouls();
                    GotRewardPopup.instance.SetReward(true,102, SetupManager.doubledSoulAmount);
                    GotRewardPopup.instance.Open();

                    if (SurvivalManager.instance != null)
                        SurvivalManager.instance.soulsGained += SetupManager.doubledSoulAmount;
                    SetupManager.doubledSoulAmount = 0;
                    // Finishing a rewarded video pulls the count back to 2, so at least three more
                    // game overs pass before the next interstitial.
                    if (gameOverCount > 2)
                        gameOverCount = 2;
                }
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }

        // Cleared on every result, including skipped and failed, so a pending amount never carries
        // over to a later video.
        SetupManager.doubledSoulAmount = 0;
    }
}
