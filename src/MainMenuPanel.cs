/*
 * Handles the main menu's button clicks: most load a scene by index, and one opens the shop popup.
 * The rankings button first makes sure the platform user is signed in. It then syncs the stored
 * social id, sends any pending high score, authenticates with the HTTP manager and loads scene 5.
 * On start, startup data is requested when a social id is already stored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class MainMenuPanel : MonoBehaviour {

    public Text singleRanking;
    public Text multiRanking;
    public PopUp storePop;
    public GameObject loadingObject;

    /// <summary>
    /// Static, so the delegate is created once and the same instance is reused each time this panel
    /// starts.
    /// </summary>
    static HttpManager.Callback startupCallback;

    // Use this for initialization
    void Start ()
    {
        // Without a stored social id no startup request is made.
        if (SetupManager.socialId != null)
        {
            HttpManager.instance.GetStartupData(startupCallback ?? (startupCallback = SetupManager.OnPlayerData));
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void ItemsClicked()
    {
        SceneLoader.instance.LoadScene(1);
    }

    public void PacksClicked()
    {
        SceneLoader.instance.LoadScene(4);
    }

    public void SurvivalClicked()
    {
        SceneLoader.instance.LoadScene(2);
    }

    public void StoreClickled()
    {
        ShopManager.instance.popup.Open();
    }

    public void RankingsClicked(bool showDaily)
    {
        loadingObject.SetActive(true);
        // The loading object stays active until the sign-in callback; on failure it is hidden and
        // nothing else happens.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((success) =>
            {
                loadingObject.SetActive(false);
                if (success)
                {
                    if (SetupManager.socialId != Social.localUser.id)
                    {
                        SetupManager.UpdateSocialId(Social.localUser.id);
                    }

                    // Reset to zero after sending so later clicks do not send the same score
                    // again.
                    if(SetupManager.tempHighScore > 0)
                    {
                        HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                        SetupManager.tempHighScore = 0;
                    }
                    HttpManager.instance.Authenticate();
                    SceneLoader.instance.LoadScene(5);
                }
            });
        }
        else
        {
            // Already signed in, so the same sync, score and authenticate steps run at once.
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

    }

}
