/*
 * Drives the items screen with typed commands over a prefs file seeded with saved values. It
 * checks the effects on souls, jades, item levels, purchase states, tier locks, displayed stats
 * and the worn skin. Items writes the file, starts the game, opens the items panel and runs the
 * extra commands, then returns the panel. One test restarts on the same prefs file to check that a
 * tier unlock persists for its own category only.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemsTests
{
    // The items screen on a prefs file holding these saved values, then these typed commands.
    static ItemsPanel Items(string saved, params string[] commands)
    {
        string prefs = Play.NewPrefs();
        // The saved values are spliced into a single JSON object after two fixed keys, so saved
        // must be comma-separated "key":value pairs with no braces.
        File.WriteAllText(prefs, "{\"tutorial1Played\":1,\"hasCompensated\":1," + saved + "}");
        Play.Start(prefs, new[] { "wait 1", "press MainMenuPanel.ItemsClicked", "wait 2" }.Concat(commands).ToArray());
        return Play.Find<ItemsPanel>();
    }

    [Fact]
    public void BoughtEquippedAndUpgradedWeaponIsWornInTheNextSurvival()
    {
        // Slot 2 is dagger1. The souls go 60000 − 1000 (tier 1 price) − 5000 − 10000 (tier 1
        // upgrades at levels 1 and 2) = 44000, leaving it at level 3.
        ItemsPanel panel = Items("\"souls\":60000", "press ItemsPanel.SelectItem 2", "press ItemsPanel.BuyItem", "press ItemsPanel.Equip",
            "press ItemsPanel.Upgrade", "press ItemsPanel.Upgrade");

        Assert.Equal(60000 - 1000 - 5000 - 10000, (int)EconomyManager.GetInstance().souls);
        Assert.Equal(3, (int)SetupManager.items["dagger1"].level);
        Assert.Equal("13", panel.stats[0].value.text);
        Assert.Equal("dagger1", panel.showcase.anim.skeleton.skin);

        // Going back to scene 0 and starting a survival run (scene 3) shows that the bought weapon
        // persists into play.
        Play.Then("press SceneLoader.LoadScene 0", "wait 2", "press MainMenuPanel.SurvivalClicked", "wait 2");
        Assert.Equal(3, Engine.sceneIndex);
        Assert.Equal("dagger1", Play.Find<CharacterController>().dresser.anim.skeleton.skin);
    }

    [Fact]
    public void LockedTierOrTooFewSoulsOrJadesBuyNothingAndTooFewJadesOpensTheShop()
    {
        // axe2 sits in tier 1, which is still locked, so buying does nothing even with 60000
        // souls.
        ItemsPanel panel = Items("\"souls\":60000,\"jades\":10", "press ItemsPanel.SelectItem 4", "press ItemsPanel.BuyItem");
        Assert.Equal(0, (int)SetupManager.items["axe2"].purchaseState);
        Assert.True(panel.tierButtons[1].lockObj.activeSelf);

        // In the hat category, hat1 needs 20 jades but only 10 are held, so paying in jades
        // (argument 1) opens the shop instead of buying.
        Play.Then("press CategoryButton[1].ButtonPressed", "press ItemsPanel.SelectItem 1", "press ItemsPanel.BuyItem", "press ItemsPanel.ItemBought 1");
        Assert.Equal(0, (int)SetupManager.items["hat1"].purchaseState);
        Assert.True(ShopManager.instance.popup.isOpen);

        EconomyManager.GetInstance().souls = 10;
        // With just 10 souls, neither the hat paid with argument 0 nor sword1 is bought, and the
        // souls stay at 10.
        Play.Then("press ItemsPanel.ItemBought 0", "press CategoryButton[0].ButtonPressed", "press ItemsPanel.SelectItem 3", "press ItemsPanel.BuyItem");
        Assert.Equal(0, (int)SetupManager.items["hat1"].purchaseState);
        Assert.Equal(0, (int)SetupManager.items["sword1"].purchaseState);
        Assert.Equal(10, (int)EconomyManager.GetInstance().souls);
    }

    [Fact]
    public void HatBoughtWithJadesThroughTheBuyPopup()
    {
        ItemsPanel panel = Items("\"jades\":500", "press CategoryButton[1].ButtonPressed", "press ItemsPanel.SelectItem 1", "press ItemsPanel.BuyItem");
        Assert.True(panel.buyPopup.isOpen);
        Assert.Equal("20", panel.buyPopup.amounts[1].text);

        // Argument 1 pays in jades: 500 − 20 = 480.
        Play.Then("press ItemsPanel.ItemBought 1");
        Assert.Equal(1, (int)SetupManager.items["hat1"].purchaseState);
        Assert.Equal(480, (int)EconomyManager.GetInstance().jades);
    }

    [Fact]
    public void UpgradeToMaxLevelUnlocksTheNextTierOfTheSubCategoryOnly()
    {
        // fist1 starts at level 5 and one upgrade takes it to 6, the top level. That unlocks tier
        // 1 of weapon subcategory 0, while tier 2 stays locked.
        ItemsPanel panel = Items("\"souls\":60000,\"itemPurchaseStateweapondagger1\":1,\"itemLevelweaponfist1\":5", "press ItemsPanel.SelectItem 0", "press ItemsPanel.Upgrade", "press ItemsPanel.Equip");

        Assert.Equal(6, (int)SetupManager.items["fist1"].level);
        // categoryTierLocks is indexed by subcategory first and tier second.
        Assert.False(SetupManager.data.itemCategories[0].categoryTierLocks[0, 1]);
        Assert.True(SetupManager.data.itemCategories[0].categoryTierLocks[0, 2]);
        Assert.False(panel.tierButtons[1].lockObj.activeSelf);

        // A top-level weapon has the lightning effect, and only it; a level 1 weapon has the shine alone.
        WeaponEffectAssigner effects = panel.showcase.weaponEffectAssigner;
        Assert.True(effects.lightningEffect.enabled && !effects.shinyEffect.enabled && !effects.shinyEffect2.enabled);
        Play.Then("press ItemsPanel.SelectItem 2", "press ItemsPanel.Equip");
        Assert.True(effects.shinyEffect.enabled && !effects.lightningEffect.enabled && !effects.shinyEffect2.enabled);

        // The next run reads the weapon's unlock back, and no other category's tier.
        Play.Start(System.Environment.GetEnvironmentVariable("PLAYER_PREFS"), "wait 1");
        // Only the weapon unlock is read back after the restart; the second category's tier 1 is
        // still locked.
        Assert.False(SetupManager.data.itemCategories[0].categoryTierLocks[0, 1]);
        Assert.True(SetupManager.data.itemCategories[1].categoryTierLocks[0, 1]);
    }
}
