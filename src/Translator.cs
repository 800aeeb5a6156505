/*
 * Looks up text by id in SetupManager.languageData, and can fill its own Text component at Start
 * when translateText is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Translator : MonoBehaviour
{
    public bool translateImage;

    public bool translateText;

    public String id;

    private Image image;

    private Text text;
    
	void Start ()
    {
        if (translateText)
        {
            text = GetComponent<Text>();
            text.text = TranslateText(id);
        }
	}

    public static String TranslateText(String textId)
    {
        // Any exception during lookup, such as a missing key, logs the id and returns the marker
        // string instead of throwing.
        try
        {
            return SetupManager.languageData[textId];
        }
        catch
        {
            Debug.Log(textId);
            return "txt_not_found";
        }
    }

    /// <summary>
    /// Returns null for every id.
    /// </summary>
    public static Sprite TranslateImage(String imageId)
    {
        return null;
    }
}
