/*
 * Shows a translated sign-in prefix followed by the fixed service name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialLoadingText : MonoBehaviour
{
    public Text text;

    void Start()
    {
        text.text = Translator.TranslateText("signingInTo") + " Google Play Games";
    }
}
