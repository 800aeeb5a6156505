/*
 * A settings popup that pauses the game while it is open and shows each option as a translated
 * name followed by on or off. Open disables the input object, sets timeScale to 0 and refreshes
 * all four labels. Each toggle changes the setting through its manager and then rewrites only its
 * own label. Close turns input back on and sets timeScale back to 1.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class SettingsMenu : PopUp
{
    public Text sound, music, rangeMarkers, blood;


    public override void Open()
    {
        base.Open();

        // The input object may not exist in every scene, so it is only disabled when present.
        if (InputManager.instance != null)
        {
            InputManager.instance.gameObject.SetActive(false);
        }
        Time.timeScale = 0;
        updateSound();
        updateMusic();
        updateRangeMarkers();
        updateBlood();
    }

    /// <summary>
    /// The label is read back after toggling, so it shows the manager's new state rather than a
    /// local guess.
    /// </summary>
    public void toggleSound()
    {
        AudioManager.instance.toggleSound();
        updateSound();
    }

    public void toggleMusic()
    {
        AudioManager.instance.toggleMusic();
        updateMusic();
    }

    public void toggleRangeMarkers()
    {
        SetupManager.ToggleRangeMarkers();
        updateRangeMarkers();
    }

    public void toggleBlood()
    {
        SetupManager.ToggleBlood();
        updateBlood();
    }

    /// <summary>
    /// Builds text such as the translated word for sound, a space, then the translated on or off.
    /// </summary>
    public void updateSound()
    {
        String data = AudioManager.instance.soundOn ? Translator.TranslateText("on") : Translator.TranslateText("off");
        sound.text = Translator.TranslateText("sound") + " " + data;
    }

    public void updateMusic()
    {
        String data = AudioManager.instance.musicOn ? Translator.TranslateText("on") : Translator.TranslateText("off");
        music.text = Translator.TranslateText("music") + " " + data;
    }
    public void updateRangeMarkers()
    {
        String data = SetupManager.isRangeMarkersOn ? Translator.TranslateText("on") : Translator.TranslateText("off");
        rangeMarkers.text = Translator.TranslateText("rangeMarkers") + " " + data;
    }

    /// <summary>
    /// The blood label reads isBloodRed under the realisticBlood text.
    /// </summary>
    public void updateBlood()
    {
        String data = SetupManager.isBloodRed ? Translator.TranslateText("on") : Translator.TranslateText("off");
        blood.text = Translator.TranslateText("realisticBlood") + " " + data;
    }

    /// <summary>
    /// Sets timeScale to 1 rather than any earlier value, so a pause set elsewhere before opening
    /// is not kept.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (InputManager.instance != null)
        {
            InputManager.instance.gameObject.SetActive(true);
        }


        Time.timeScale = 1;
    }

    public void RestorePurchases()
    {
        ShopManager.instance.RestorePurchases();
    }
}
