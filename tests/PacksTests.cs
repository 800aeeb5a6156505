/*
 * Covers packs, the shop, settings, spending, achievements and item upgrades. Prefs writes a raw
 * prefs file, ToPacks starts the game on it and opens the packs panel, and Jades reads the current
 * jade balance. Most tests mix typed commands with direct calls on SetupManager, EconomyManager
 * and the panels. Several restart on the same prefs file to prove that a change was saved. Pack
 * contents are checked against each pack's own count fields across repeated openings.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PacksTests
{
    /// <summary>
    /// Unlike the items helper, nothing is added, so the JSON must be a whole object.
    /// </summary>
    static string Prefs(string json)
    {
        string prefs = Play.NewPrefs();
        File.WriteAllText(prefs, json);
        return prefs;
    }

    static void ToPacks(string prefs) { Play.Start(prefs, "wait 1", "press MainMenuPanel.PacksClicked", "wait 2"); }

    static int Jades { get { return EconomyManager.GetInstance().jades; } }

    [Fact]
    public void OpeningAnOwnedPackUsesItAndShowsItsContentsElseOffersToBuy()
    {
        // "packAmount2":1 gives one owned copy of pack 2.
        ToPacks(Prefs("{\"packAmount2\":1}"));
        PacksPanel panel = Play.Find<PacksPanel>();
        // The 0.5 s wait catches the contents canvas mid-fade, with alpha strictly between 0 and
        // 1. After a further second and a click it reads 1.
        Play.Then("press PackButton[2].OnOpen", "wait 0.5");

        Assert.Equal(0, SetupManager.data.packs[2].amount);
        Assert.Equal("0", panel.packButtons[2].amountText.text);
        Assert.Equal("10", panel.smallPackItems[0].amount.text);
        // Slot 12 is the won-item slot; its itemId is marked bought (purchase state 1).
        Assert.True(panel.packItems[12].gameObject.activeSelf);
        Assert.Equal(1, (int)SetupManager.items[panel.packItems[12].itemId].purchaseState);
        Assert.True(panel.packItemsCanvas.alpha > 0 && panel.packItemsCanvas.alpha < 1);
        Play.Then("wait 1", "press PackItemObject[1].OnClick");
        Assert.Equal(1, panel.packItemsCanvas.alpha);
        Assert.Equal("Soul Stone", panel.packItems[1].itemPopup.title.text);

        // With no copies of pack 2 left, opening it offers to buy one for 1000 jades instead.
        Play.Then("press PackButton[2].OnOpen");
        Assert.True(panel.buyPackPopup.isOpen);
        Assert.Equal("Buy for 1000 jades", panel.buyPackPopup.title.text);
    }

    [Fact]
    public void BuyingAPackTakesJadeOrOpensTheShop()
    {
        ToPacks(Prefs("{\"jades\":350}"));
        PacksPanel panel = Play.Find<PacksPanel>();
        // With 350 jades, asking for pack 3 leaves the buy popup closed.
        Play.Then("press PacksPanel.BuyPack 3");
        Assert.False(panel.buyPackPopup.isOpen);

        // Pack 1 costs 300, taking the balance from 350 to 50 and adding one pack.
        Play.Then("press PacksPanel.BuyPack 1", "press PacksPanel.PackBought");
        Assert.StartsWith("2 random buff stones x3", panel.buyPackPopup.description.text);
        Assert.Equal(50, Jades);
        Assert.Equal(1, SetupManager.data.packs[1].amount);

        // A second purchase with only 50 jades changes neither the balance nor the pack count and
        // opens the shop popup.
        Play.Then("press PacksPanel.PackBought");
        Assert.Equal(50, Jades);
        Assert.Equal(1, SetupManager.data.packs[1].amount);
        Assert.True(panel.shopPopUp.isOpen);
    }

    [Fact]
    public void ShopListsActiveIapsAndItsButtonsAddJadeOrLog()
    {
        // Console output is captured to check the log lines and is restored in finally, so a
        // failing assertion does not leave it redirected.
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            Play.Start(Play.NewPrefs(), "wait 1", "press MainMenuPanel.StoreClickled", "wait 1");
            var buttons = Engine.Find<ShopBuyButton>().Where(b => b.gameObject.activeInHierarchy).ToList();
            Assert.Equal(new[] { "500", "1500", "5000" }, buttons.Select(b => b.jadeAmountText.text));
            Assert.Equal("%25 discount", buttons[2].discountText.text);

            // Only the buy button adds jade (1500). The unknown product id and the restore only
            // write to the log, and the shop popup ends closed.
            Play.Then("press ShopBuyButton[2].BuyButtonPressed", "press ShopManager.BuyProductID jades_none", "press SettingsMenu.RestorePurchases");
            Assert.Equal(1500, Jades);
            Assert.False(ShopManager.instance.popup.isOpen);
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Unrecognized product: 'jades_none'", log.ToString());
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", log.ToString());
    }

    [Fact]
    public void SettingsPauseAndTheirTogglesLastToTheNextRun()
    {
        string prefs = Play.NewPrefs();
        // Opening settings pauses the game by setting timeScale to 0, and closing restores it to
        // 1.
        Play.Start(prefs, "wait 1", "press SettingsMenu.Open", "press SettingsMenu.toggleMusic", "press SettingsMenu.toggleSound");
        SettingsMenu settings = Play.Find<SettingsMenu>();
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("Music Off", settings.music.text);
        Assert.Equal(0, AudioManager.instance.soundtrackSource.volume);
        Play.Then("press SettingsMenu.Close");
        Assert.Equal(1, Time.timeScale);

        // The restart on the same prefs file shows that both toggles were saved: music stays
        // silent and the hit sound does not play.
        Play.Start(prefs, "wait 1", "press SettingsMenu.Open");
        Assert.Equal("Sound Off", Play.Find<SettingsMenu>().sound.text);
        Assert.Equal(0, AudioManager.instance.soundtrackSource.volume);
        AudioManager.instance.playGotHitSound();
        Assert.False(AudioManager.instance.hitSource.isPlaying);
    }

    [Fact]
    public void PackContentsStayWithinEachPacksCounts()
    {
        ToPacks(Play.NewPrefs());
        PacksPanel panel = Play.Find<PacksPanel>();
        foreach (SetupManager.Pack pack in SetupManager.data.packs)
            for (int n = 0; n < 15; n++)
            {
                // Each round gives the pack one copy, opens it, and compares every stone count and
                // the jades with their values from just before.
                int[] before = SetupManager.data.packItems.Select(s => s.amount).ToArray();
                int jades = Jades;
                pack.Gain(1);
                panel.OpenPack(pack.id);

                int[] gained = SetupManager.data.packItems.Select((s, i) => s.amount - before[i]).ToArray();
                // The first three pack items are buff stones and the rest are upgrade stones. The
                // number of stone slots that gained must equal the pack's stone amount, and each
                // gain must equal its stack amount.
                Assert.Equal(Enumerable.Repeat(pack.buffStoneStackAmount, pack.buffStoneAmount), gained.Take(3).Where(g => g > 0));
                Assert.Equal(Enumerable.Repeat(pack.upgradeStoneStackAmount, pack.upgradeStoneAmount), gained.Skip(3).Where(g => g > 0));
                // Every opening adds at least 1 jade and less than highMaxJade.
                Assert.InRange(Jades - jades, 1, pack.highMaxJade - 1);
                Assert.Equal(0, pack.amount);

                SetupManager.Item won = panel.packItems[12].gameObject.activeSelf ? SetupManager.items[panel.packItems[12].itemId] : null;
                // A won item, if any, comes from category 3 or later, fits within capeLength and
                // is special only when the pack allows special skins.
                Assert.True(won == null || (won.categoryIndex >= 3 && won.length <= pack.capeLength && (!won.isSpecial || pack.specialSkin)));
                // The slot is hidden again so the next round sees only an item won in that round.
                panel.packItems[12].gameObject.SetActive(false);
            }
        // After 15 openings of every pack, every tier 0 item in categories 3 and later is owned.
        Assert.All(SetupManager.data.itemCategories.Skip(3).SelectMany(c => c.tier[0]), i => Assert.Equal(1, (int)i.purchaseState));
    }

    [Fact]
    public void SpendingIsRefusedWhenShortAndSoulAchievementsCompleteTheHighestReached()
    {
        Play.Start(Play.NewPrefs(), "wait 1");
        EconomyManager economy = EconomyManager.GetInstance();
        economy.jades = 100;
        economy.souls = 50098;
        // Spending one more than the balance is refused and changes nothing, while spending
        // exactly the balance succeeds and leaves 0.
        Assert.False(economy.TryBuyWithJade(101));
        Assert.True(economy.TryBuyWithJade(100));
        Assert.Equal(0, Jades);

        Assert.False(economy.TryBuyWithSoul(50099));
        Assert.True(economy.TryBuyWithSoul(100));
        Assert.Equal(49998, (int)economy.souls);
        // After the soul spend, only achievement 1 of category 1 is complete and the achievement
        // popup opens.
        Assert.Equal(new[] { false, true, false, false, false }, SetupManager.data.achievementCategories[1].achievements.Select(a => a.achieved));
        Assert.True(AchievementManager.instance.popup.isOpen);

        economy.GainSoul(1);
        economy.SaveSouls();
        // After gaining one soul and saving, achievement 2 is complete too, while achievement 0
        // stays incomplete.
        Assert.True(SetupManager.data.achievementCategories[1].achievements[2].achieved);
        Assert.False(SetupManager.data.achievementCategories[1].achievements[0].achieved);
    }

    [Fact]
    public void ItemsUpgradeOnlyWhenBoughtUpToMaxLevelAndUnlockTiersInOrder()
    {
        string prefs = Play.NewPrefs();
        Play.Start(prefs, "wait 1");
        SetupManager.Item sword = SetupManager.items["sword1"];
        // Upgrading an unbought item does nothing; the level stays 1.
        sword.Upgrade();
        Assert.Equal(1, (int)sword.level);

        sword.Buy();
        sword.Equip();
        // Seven upgrades on the bought sword stop at level 6, completing the first five weapon
        // achievements. The popup shows the last one reached.
        for (int i = 0; i < 7; i++) sword.Upgrade();
        Assert.Equal(6, (int)sword.level);
        Assert.Equal(new[] { true, true, true, true, true, false }, SetupManager.data.achievementCategories[2].achievements.Take(6).Select(a => a.achieved));
        Assert.Equal(Translator.TranslateText("achievementweapon4Title"), AchievementManager.instance.popup.title.text);

        SetupManager.Item fist = SetupManager.items["fist1"];
        // GetLockedTier gives the next locked tier and returns 0 once all are unlocked. The fist's
        // unlocks leave dagger1 still at tier 1.
        Assert.Equal(1, fist.GetLockedTier());
        fist.UnlockTier();
        Assert.Equal(2, fist.GetLockedTier());
        fist.UnlockTier();
        Assert.Equal(0, fist.GetLockedTier());
        Assert.Equal(1, SetupManager.items["dagger1"].GetLockedTier());

        Play.Start(prefs, "wait 1");
        Assert.Equal(6, (int)SetupManager.items["sword1"].level);
        Assert.Equal("sword1", (string)SetupManager.data.itemCategories[0].equippedItemId);
        Assert.Equal(0, SetupManager.items["fist1"].GetLockedTier());
    }

    [Fact]
    public void SoulPriceTablesByTierAndLevel()
    {
        // Tiers 0 and 5 return -1 for both the buy price and the upgrade price.
        Assert.Equal(new[] { -1, 1000, 50000, 250000, 1250000, -1 }, Enumerable.Range(0, 6).Select(SetupManager.GetLinearWeaponTierSoulPrice));
        // Upgrade prices are looked up by tier and level; level 4 repeats the level 3 price in
        // every tier.
        int[][] upgrade = Enumerable.Range(0, 6).Select(t => Enumerable.Range(1, 4).Select(l => SetupManager.GetLinearWeaponUpgradeSoulPrice(t, l)).ToArray()).ToArray();
        Assert.Equal(new[] { -1, -1, -1, -1 }, upgrade[0]);
        Assert.Equal(new[] { 5000, 10000, 15000, 15000 }, upgrade[1]);
        Assert.Equal(new[] { 25000, 50000, 75000, 75000 }, upgrade[2]);
        Assert.Equal(new[] { 150000, 200000, 250000, 250000 }, upgrade[3]);
        Assert.Equal(new[] { 1000000, 1250000, 1500000, 1500000 }, upgrade[4]);
        Assert.Equal(new[] { -1, -1, -1, -1 }, upgrade[5]);
    }
}
