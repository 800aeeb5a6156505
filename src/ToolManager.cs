using UnityEngine;

/// <summary>
/// Shared text helpers of a scene: numbers as the HUD shows them and the dots of a loading text.
/// </summary>
public class ToolManager : MonoBehaviour
{
    public static ToolManager instance;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Groups thousands with commas, for example 1250000 gives "1,250,000".
    /// </summary>
    public string SetNumberFormat(int number)
    {
        return number.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One to three dots, one more every third of a second of unscaled time.
    /// </summary>
    public string GetLoadingDots()
    {
        return new string('.', (int)(Time.unscaledTime * 3) % 3 + 1);
    }
}
