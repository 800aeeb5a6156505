/*
 * Copies SetupManager's mastery and rating into two texts each frame, rewriting a text only when
 * its truncated value changes.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class Badge : MonoBehaviour {

	public Image badgeImage;
	public Image bannerImage;
	public Text multiplierText;
	public Text ratingText;

	public float rating;
	public float oldMastery;
	public float oldRating;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Casting to int drops the fraction, so a rating moving from 12.3 to 12.8 stays 12 and
		// causes no text update.
		rating = (int) SetupManager.rating;
		if (oldMastery != (int) SetupManager.mastery) {
			multiplierText.text = SetupManager.mastery.ToString();
			oldMastery = (int) SetupManager.mastery;
		}

		if (oldRating != rating) {
			ratingText.text = ((int) rating).ToString();
			oldRating = rating;
		}
	}
}
