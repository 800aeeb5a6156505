/*
 * Runs the items screen. Start selects category 0. ChangeCategory repaints the category buttons,
 * lists the names of the category's items and selects the equipped item. SelectItem stores the
 * picked item, and ShowItem redraws its text, stats and tier buttons from it. BuyItem, ItemBought,
 * Equip and Upgrade change that stored item through SetupManager and EconomyManager, then call
 * ShowItem again. The category and item fields are the shared state that every action reads, so an
 * item must be selected before any of them is used.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The items screen: lists the items of the chosen category and marks that category's button; shows the picked item
/// (name, level, price, owned and equipped, its stats and tiers) and buys, equips and upgrades it.
/// Tiers: an item upgraded to its maxLevel unlocks the next locked tier of its sub-category. SetupManager.Item.Upgrade
/// stops at maxLevel and Item.GetLockedTier looks from the item's own tier upwards (categoryTierLocks index i is tier i + 1,
/// index 0 is never locked: SetupManager.Setup reads the locks from 1), so a tier opens when one below it is fully upgraded.
/// </summary>
public class ItemsPanel : MonoBehaviour
{
    public CategoryButton[] categoryButtons;
    public Text itemsText;
    public Text itemText;
    public ItemStat[] stats;
    public TierButton[] tierButtons;
    public BuyPopup buyPopup;
    public Dresser showcase;
    /// <summary>
    /// This is an index into SetupManager.data.itemCategories, and it is set only by
    /// ChangeCategory.
    /// </summary>
    public int category;
    /// <summary>
    /// This is the picked item, set by SelectItem; every action and ShowItem read it.
    /// </summary>
    private SetupManager.Item item;

    void Start()
    {
        ChangeCategory(0);
    }

    public void ChangeCategory(int id)
    {
        category = id;
        foreach (CategoryButton button in categoryButtons)
        {
            // Only the button whose id matches gets the activated background and icon.
            bool active = button.id == id;
            button.bg.sprite = active ? button.activatedBg : button.normalBg;
            button.icon.sprite = active ? button.activatedIcon : button.normalIcon;
        }

        string names = string.Empty;
        foreach (SetupManager.Item item in SetupManager.data.itemCategories[id].items)
        {
            // Each name is followed by "\n", and TrimEnd then removes the last one: "A\nB\n"
            // becomes "A\nB", and an empty category gives an empty text.
            names += Translator.TranslateText(item.id + "Name") + "\n";
        }
        itemsText.text = names.TrimEnd('\n');
        // equippedItem must be one of the category's items, because IndexOf otherwise gives -1 and
        // SelectItem indexes with it.
        SelectItem(SetupManager.data.itemCategories[id].items.IndexOf(SetupManager.data.itemCategories[id].equippedItem));
    }

    public void SelectItem(int index)
    {
        item = SetupManager.data.itemCategories[category].items[index];
        ShowItem();
    }

    void ShowItem()
    {
        SetupManager.ItemCategory itemCategory = SetupManager.data.itemCategories[category];
        string price = string.Empty;
        // The price text has three cases. An item not bought shows a soul price by tier for
        // category 0, or souls and jades for other categories. An owned item below maxLevel shows
        // the upgrade price. An owned item at maxLevel shows no price.
        if (item.purchaseState == SetupManager.Item.PurchaseState.None)
        {
            price = category == 0 ? SetupManager.GetLinearWeaponTierSoulPrice(item.tier) + " " + Translator.TranslateText("souls")
                : item.coinPrice + " " + Translator.TranslateText("souls") + " / " + item.jadePrice + " " + Translator.TranslateText("jades");
        }
        else if (item.level < item.maxLevel)
        {
            price = Translator.TranslateText("upgrade") + " " + SetupManager.GetLinearWeaponUpgradeSoulPrice(item.tier, item.level) + " " + Translator.TranslateText("souls");
        }
        string state = item.purchaseState == SetupManager.Item.PurchaseState.None ? "notOwned" : item == itemCategory.equippedItem ? "equipped" : "owned";
        // The text has four lines: the name, "level" with level/maxLevel (for example 3/5), the
        // price line, and the state.
        itemText.text = string.Format("{0}\n{1} {2}/{3}\n{4}\n{5}", Translator.TranslateText(item.id + "Name"), Translator.TranslateText("level"),
            (int)item.level, item.maxLevel, price, Translator.TranslateText(state));

        for (int i = 0; i < stats.Length; i++)
        {
            // A slot is shown only if the category has a stat at that index: with 3 stats, slots 0
            // to 2 are shown and slot 3 is hidden.
            stats[i].gameObject.SetActive(i < itemCategory.stats.Count);
            if (i < itemCategory.stats.Count)
            {
                stats[i].id = itemCategory.stats[i];
                stats[i].value.text = item.GetStat(i).ToString();
            }
        }
        for (int i = 0; i < tierButtons.Length; i++)
        {
            // The tier is 1-based, so tier 2 activates button 1.
            tierButtons[i].Activate(i == item.tier - 1);
            // The lock flag is read from the row for the item's sub-category and the column for
            // this button.
            tierButtons[i].lockObj.SetActive(itemCategory.categoryTierLocks[item.subCategory, i]);
        }
    }

    public void BuyItem()
    {
        // This does nothing when purchaseState is 1 or when the item's own tier is locked in its
        // sub-category.
        if (item.purchaseState == 1 || SetupManager.data.itemCategories[category].categoryTierLocks[item.subCategory, item.tier - 1])
        {
            return;
        }
        if (category == 0)
        {
            // Category 0 buys at once with souls, and ShowItem redraws whether or not the payment
            // went through.
            if (EconomyManager.GetInstance().TryBuyWithSoul(SetupManager.GetLinearWeaponTierSoulPrice(item.tier)))
            {
                item.Buy();
            }
            ShowItem();
        }
        else
        {
            buyPopup.Open();
            buyPopup.title.text = Translator.TranslateText(item.id + "Name");
            int[] prices = { item.coinPrice, item.jadePrice };
            for (int i = 0; i < prices.Length; i++)
            {
                // A price of 0 or less hides that currency's button.
                buyPopup.buttons[i].gameObject.SetActive(prices[i] > 0);
                buyPopup.amounts[i].text = prices[i].ToString();
            }
        }
    }

    // The buy popup's buttons: 0 pays souls, 1 pays jades.
    public void ItemBought(int currency)
    {
        EconomyManager economy = EconomyManager.GetInstance();
        // Currency 0 pays coinPrice in souls and currency 1 pays jadePrice in jades; a failed jade
        // payment opens the shop, and a failed soul payment does nothing.
        if (currency == 0 ? economy.TryBuyWithSoul(item.coinPrice) : economy.TryBuyWithJade(item.jadePrice))
        {
            item.Buy();
            buyPopup.Close();
            ShowItem();
        }
        else if (currency == 1)
        {
            ShopManager.instance.popup.Open();
        }
    }

    public void Equip()
    {
        if (item.purchaseState == 1)
        {
            item.Equip();
            // The showcase is redressed after equipping, so it shows the new item.
            showcase.DressAll();
            ShowItem();
        }
    }

    public void Upgrade()
    {
        // Because && stops at the first false check, souls are only charged once the item is owned
        // and below maxLevel.
        if (item.purchaseState == 1 && item.level < item.maxLevel && EconomyManager.GetInstance().TryBuyWithSoul(SetupManager.GetLinearWeaponUpgradeSoulPrice(item.tier, item.level)))
        {
            item.Upgrade();
            // The tier unlocks on the upgrade that reaches maxLevel: with a maxLevel of 5, going
            // from 4 to 5 calls UnlockTier.
            if (item.level == item.maxLevel)
            {
                item.UnlockTier();
            }
            ShowItem();
        }
    }
}
