/*
 * Popup that shows a reward and grants it. SetReward picks an image, amount and caption from the
 * reward type and credits the economy or a pack. Closing the popup asks SetupManager to check for
 * more rewards.
 */
using UnityEngine;
using UnityEngine.UI;

public class GotRewardPopup : PopUp {

	public Image rewardImage;
	public Text amountText;
	public Text descText;

	public Sprite[] sprites;

	/// <summary>
	/// Set in Awake to the last instance that woke, so other code can reach it without a reference.
	/// </summary>
	public static GotRewardPopup instance;

	void Awake(){
		instance = this;
	}

	/// <summary>
	/// Types 999, 100, 101 and 102 are special codes. Any other type indexes the sprites array and
	/// the switch below, and amount is only used on that path.
	/// </summary>
	public void SetReward(bool isDaily, int type, int amount = 0){
        if (type == 999)
        {
            EconomyManager.GetInstance().GainJade(5000);
            rewardImage.sprite = sprites[1];
            rewardImage.SetNativeSize();
            descText.text = "Welcome!";
            descText.text = "The upgrade system has changed and old stones are removed!";
            amountText.text = "5000";
            EconomyManager.GetInstance().SaveJades();
        }
        else
        if (type == 100) {
			// Review reward: one unit is gained on packs[2].
			SetupManager.data.packs[2].Gain(1);
			amountText.text = string.Empty;
			descText.text = Translator.TranslateText("reviewReward");
			rewardImage.sprite = sprites[4];
			rewardImage.SetNativeSize();
		}
		else
		if (type == 101) {
			SetupManager.data.packs[0].Gain(1);
			amountText.text = string.Empty;
			descText.text = Translator.TranslateText("wonReward");
			rewardImage.sprite = sprites[2];
			rewardImage.SetNativeSize();
		}else if (type == 102) {
			// Only the text and image change here; no souls are granted in this method.
			amountText.text = SetupManager.doubledSoulAmount.ToString();
			descText.text = "+ " + Translator.TranslateText("souls");
			rewardImage.sprite = sprites[0];
			rewardImage.SetNativeSize();
		} else {
			if (isDaily) {
				descText.text = Translator.TranslateText("dailyChallengeReward");
			} else {
				descText.text = Translator.TranslateText("weeklyChallengeReward");
			}

			// An amount of 0 or 1 shows no number.
			if (amount > 1) {
				amountText.text = amount.ToString ();
			} else {
				amountText.text = string.Empty;
			}

			// Type must be a valid sprites index. For example, type 3 shows sprites[3] and adds
			// amount to packs[1], while types above 5 show a sprite but grant nothing.
			rewardImage.sprite = sprites [type];
			rewardImage.SetNativeSize ();

			switch (type) {

			case 0:
				EconomyManager.GetInstance ().GainSoul (amount);
				EconomyManager.GetInstance ().SaveSouls ();
				break;

			case 1:
				EconomyManager.GetInstance ().GainJade (amount);
				EconomyManager.GetInstance ().SaveJades ();
				break;

			case 2:
				SetupManager.data.packs [0].Gain (amount);
				break;

			case 3:
				SetupManager.data.packs [1].Gain (amount);
				break;

			case 4:
				SetupManager.data.packs [2].Gain (amount);
				break;

			case 5:
				SetupManager.data.packs [3].Gain (amount);
				break;
			}
		}
	}

	public override void Close(){
		base.Close ();
		// Closing triggers the next reward check in SetupManager.
		SetupManager.CheckForRewards ();
	}
}
