/*
 * Shows the player's soul balance, easing toward it each frame; GetInstance creates the economy
 * manager if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoulsText : MonoBehaviour
{
    private float souls = 0f;
    public Text soulText;

    void Start()
    {
        soulText = GetComponent<Text>();
    }

    void Update()
    {
        // The extra 0.9 lets the truncated number reach the exact balance.
        souls = Mathf.Lerp(souls, (int)EconomyManager.GetInstance().souls + 0.9f, Time.deltaTime * 4);

        soulText.text = ToolManager.instance.SetNumberFormat((int)souls);
    }
}
