/*
 * Each test boots the game anew through Play.Start on a fresh or hand-written prefs file and lets
 * simulated time pass with "wait" commands. It then reads the resulting state: the scene index,
 * the loaded setup data, UI Text labels found by name, and what a second run reads back from the
 * same file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    /// <summary>
    /// First throws when no Text has that name, so a missing label fails the test instead of
    /// yielding null.
    /// </summary>
    static string Text(string name) { return Engine.Find<Text>().First(t => t.name == name).text; }

    [Fact]
    public void StartReachesTheMainMenuWithConfigAndTexts()
    {
        Play.Start(Play.NewPrefs(), "wait 3");

        Assert.Equal(1, Engine.sceneIndex);
        Assert.Equal(6, SetupManager.data.itemCategories.Count);
        Assert.Equal("fist1", (string)SetupManager.data.itemCategories[0].equippedItemId);
        Assert.Equal("0", Text("Souls"));
        Assert.Equal("1000", Text("Rating"));
        Assert.NotEqual("txt_not_found", Translator.TranslateText("namelessWarrior"));
    }

    [Fact]
    public void SavedProgressIsReadBackByTheNextRunOnTheSameFile()
    {
        string prefs = Play.NewPrefs();
        Play.Start(prefs, "wait 1");
        EconomyManager.GetInstance().GainJade(1234);
        SetupManager.ToggleBlood();

        Play.Start(prefs, "wait 3");
        // The thousands separator is part of the expected label text.
        Assert.Equal("1,234", Text("Jades"));
        Assert.False(SetupManager.isBloodRed);

        // A brand-new file shows the defaults again, so the values above came from the file and
        // not from static state surviving Engine.Reset.
        Play.Start(Play.NewPrefs(), "wait 3");
        Assert.Equal("0", Text("Jades"));
        Assert.True(SetupManager.isBloodRed);
    }

    [Fact]
    public void ItemsScreenSwitchesCategory()
    {
        Play.Start(Play.NewPrefs(), "wait 1", "press MainMenuPanel.ItemsClicked", "wait 2", "press CategoryButton[2].ButtonPressed");

        Assert.Equal(2, Engine.sceneIndex);
        ItemsPanel panel = Play.Find<ItemsPanel>();
        Assert.Equal(2, panel.category);
        Assert.StartsWith(Translator.TranslateText("bracelet0Name"), panel.itemsText.text);
        // Only the pressed third button (index 2) carries the activated background; the first two
        // keep the normal one.
        Assert.Equal(new[] { "normalBg", "normalBg", "activatedBg" }, panel.categoryButtons.Take(3).Select(b => b.bg.sprite.name));
    }

    [Fact]
    public void EquippedCapeColoursTheCloakAndTheFigureDressesOn()
    {
        string prefs = Play.NewPrefs();
        // The JSON is written before Start, so setup reads cape2 as the equipped cape on its first
        // load.
        File.WriteAllText(prefs, "{\"equippedcape\":\"cape2\"}");
        Play.Start(prefs, "wait 1", "press MainMenuPanel.ItemsClicked", "wait 2");

        Dresser figure = Engine.Find<Dresser>().First(d => d.name == "Character");
        Assert.Equal(0x1E / 255f, figure.cloak.cloakSprite.color.r);
        Assert.Equal(Color.white.b, figure.cloak.lineRenderer.endColor.b);
        Assert.True(figure.weaponTrail.activeSelf);
    }
}
