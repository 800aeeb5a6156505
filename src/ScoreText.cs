/*
 * Shows SetupManager.lastScore as a number that counts up smoothly each frame instead of jumping.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreText : MonoBehaviour
{
    private float score = 0;
    public Text soulText;

    void Start()
    {
        soulText = GetComponent<Text>();
    }

    void Update()
    {
        // Aiming 0.9 above the target lets the truncated value reach it, e.g. 10.9 makes the
        // display show 10.
        score = Mathf.Lerp(score, SetupManager.lastScore + 0.9f, Time.deltaTime * 4);

        soulText.text = ToolManager.instance.SetNumberFormat((int)score);
    }
}
