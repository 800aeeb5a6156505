/*
 * Eases a text toward the best score plus one, using the daily high score when a social id is set
 * and the temporary one otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
public class BestScoreText : MonoBehaviour {

	private float score;
	public Text soulText;

	// Use this for initialization
	void Start () {
		soulText = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
		if (SetupManager.socialId != null) {
			// At 60 fps each frame closes about 7% of the remaining gap.
			score = Mathf.Lerp (score, SetupManager.dailyHighScore+1, Time.deltaTime * 4f);
		} else {
			score = Mathf.Lerp (score, SetupManager.tempHighScore+1, Time.deltaTime * 4f);
		}
		soulText.text =  ToolManager.instance.SetNumberFormat((int) score);
	}
}
