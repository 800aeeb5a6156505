/*
 * Shows the souls gained in the current survival run, easing toward survivalManager.soulsGained
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoulsTextSurvival : MonoBehaviour
{
    private float souls = 0f;
    public Text soulText;
    public SurvivalManager survivalManager;

    void Start()
    {
        soulText = GetComponent<Text>();
    }

    void Update()
    {
        // Adding 0.9 lets the truncated display reach the gained count instead of stopping one
        // below it.
        souls = Mathf.Lerp(souls, (int)survivalManager.soulsGained + 0.9f, Time.deltaTime * 4);

        soulText.text = ToolManager.instance.SetNumberFormat((int)souls);
    }
}
