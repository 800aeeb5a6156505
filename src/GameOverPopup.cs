/*
 * End-of-run popup that shows the dressed player showcase and one of three offer panels while a
 * TNCPManager overlay is visible. Close hides both the showcase and the overlay.
 */
using UnityEngine;

public class GameOverPopup : PopUp {
    public GameObject playerShowcase;
    public Dresser dresser;

    public GameObject offerWallPanel;
    public GameObject reviewPanel;
    public GameObject videoPanel;

    public SurvivalManager survivalManager;

    public void Start() {
        // Closes shortly after starting, so the popup stays hidden until Open is called.
        Invoke("Close", 0.01f);
    }

    public override void Open() {
        base.Open();
        playerShowcase.SetActive(true);
        dresser.DressAll();

        // Exactly one panel is shown: the review panel when a review reward is due, else the offer
        // wall when no video is loaded, else the video panel.
        if (SetupManager.CheckReviewRewardWin()) {
            offerWallPanel.SetActive(false);
            reviewPanel.SetActive(true);
            videoPanel.SetActive(false);
        }
        else if (!ZaldatoAds.getInstance().isVideoLoaded()) {
            offerWallPanel.SetActive(true);
            reviewPanel.SetActive(false);
            videoPanel.SetActive(false);
        }
        else {
            offerWallPanel.SetActive(false);
            reviewPanel.SetActive(false);
            videoPanel.SetActive(true);
        }

        if (SetupManager.DidWinReward()) {
            GotRewardPopup.instance.SetReward(false, 101, 0);
            GotRewardPopup.instance.Open();
        }
        TNCPManager.Show();
    }

    public override void Close() {
        TNCPManager.Hide();
        playerShowcase.SetActive(false);
        base.Close();
    }

    public void PacksButton() {
        TNCPManager.Hide();
        SceneLoader.instance.LoadScene(4);
    }

    public void RateUsButton() {
        reviewPanel.SetActive(false);
        SetupManager.PressedReviewButton();
        Application.OpenURL("market://details?id=com.example.duelgame");
    }

    public void DoubleSoulButton() {
        offerWallPanel.SetActive(true);
        // The amount is cast to int and stored before the rewarded video starts.
        SetupManager.doubledSoulAmount = (int)survivalManager.soulsGained;
        videoPanel.SetActive(false);
        AdManager.instance.ShowRewardedVideo();
    }
}
