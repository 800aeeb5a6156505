/*
 * Shows an achievement in one popup that persists across scenes, and closes the popup on the first
 * frame after its display time runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementManager : MonoBehaviour {

	public static AchievementManager instance;

	public PopUp popup;
	public double closeTime;
	public double duration;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(transform.parent.gameObject);
		} else {
			Destroy(transform.parent.gameObject);
		}
	}

	void Update() {
		if (popup.isOpen && closeTime < Time.time) {
			popup.Close();
		}
	}

	public void ShowAchievement(string titleString, string descriptionScript) {
		popup.title.text = titleString;
		popup.description.text = descriptionScript;
		popup.Open();
		// For example, a duration of 3 at time 10 gives a closeTime of 13, and a new call resets
		// it.
		closeTime = Time.time + duration;
	}
}
