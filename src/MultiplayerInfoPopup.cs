/*
 * Duel popup that starts and watches a matchmaking search. Open marks the search as wanted, makes
 * sure the platform user is signed in, syncs the social id and any pending high score, and then
 * calls SearchForGames. Update shows the current stage and closes the popup when the manager falls
 * back to Idle. Closing clears shouldBeSearching, which makes the manager drop the matchmaking
 * link.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using UnityEngine.Analytics;

public class MultiplayerInfoPopup : PopUp {

	public Text infoText;
	public PopUp namePopup;
	public GameObject loadingObject;
	private void Start()
	{
		
	}


    public override void Open()
    {
        Analytics.CustomEvent("DuelButtonClicked");

        MatchmakingManager.instance.shouldBeSearching = true;
        if (!Social.localUser.authenticated)
        {
            loadingObject.SetActive(true);
            // Sign-in runs asynchronously. On failure the loading indicator is hidden and the
            // popup stays shut.
            Social.localUser.Authenticate((bool success) =>
            {
                loadingObject.SetActive(false);
                if (success)
                {
                    if (SetupManager.socialId != Social.localUser.id)
                    {
                        SetupManager.UpdateSocialId(Social.localUser.id);
                    }
                    if (SetupManager.tempHighScore > 0)
                    {
                        HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                        SetupManager.tempHighScore = 0;
                    }
                    MatchmakingManager.instance.SearchForGames();
                    base.Open();
                }
            });
        }
        else
        {
			if (SetupManager.socialId != Social.localUser.id)
            {
                SetupManager.UpdateSocialId(Social.localUser.id);
            }
            if (SetupManager.tempHighScore > 0)
            {
                HttpManager.instance.SendNewScore(SetupManager.tempHighScore);
                SetupManager.tempHighScore = 0;
            }
            MatchmakingManager.instance.SearchForGames();
            base.Open();
        }
    }

    public override void Close()
    {
        MatchmakingManager.instance.shouldBeSearching = false;
        base.Close();
    }
	/// <summary>
	/// base.Update must run to drive the fade inherited from PopUp.
	/// </summary>
	public override void Update() {
		base.Update ();

		if (MatchmakingManager.instance.currentStatus != MatchmakingManager.status.SearchingGame) {
			infoText.text = Translator.TranslateText("connecting")+ToolManager.instance.GetLoadingDots();
		} else {
			infoText.text=Translator.TranslateText("lookingForOpponent")+ToolManager.instance.GetLoadingDots();
		}
		// Idle while the popup is open means the search ended, for example when the server closed
		// the link for a reason other than priority.
		if (isOpen && MatchmakingManager.instance.currentStatus==MatchmakingManager.status.Idle) {
			Close ();
		}
	}
	public void Disconnect() {
		MatchmakingManager.instance.Disconnect();
	}

	/// <summary>
	/// Each teardown path closes an open popup so the search flag is cleared.
	/// </summary>
	void OnDestroy()
	{
		if (isOpen)
			Close();
	}
	void OnDisable()
	{
		if (isOpen)
			Close();
	}
	void OnApplicationPause()
	{
		if (isOpen)
			Close();
	}
}
