/*
 * Shows the jade balance as formatted text, easing the shown number toward the current balance
 * every frame.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class JadesText : MonoBehaviour
{
    private float jades;
    public Text jadeText;

    void Start()
    {
        jadeText = GetComponent<Text>();
    }

    void Update()
    {
        // The added 0.9 lets the eased value, once truncated to int, actually reach the balance.
        jades = Mathf.Lerp(jades, (int)EconomyManager.GetInstance().jades + 0.9f, Time.deltaTime * 4);

        jadeText.text = ToolManager.instance.SetNumberFormat((int)jades);
    }
}
