/*
 * Builds the items scene. It adds the scene tools, an ItemsPanel with its two text labels, and
 * souls and jades counters. It then adds six category buttons, a showcase dresser that it shares
 * with a stat description popup, four stat slots, three tier buttons, and a buy popup with two
 * buttons and their amounts. Every part is linked back to the panel, which drives them once it
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void Items()
    {
        GameObject canvas = Obj("Items");
        SceneTools(canvas.transform);
        ItemsPanel panel = Add<ItemsPanel>("ItemsPanel", canvas.transform);
        panel.itemsText = Label("ItemsList", panel.transform);
        panel.itemText = Label("Item", panel.transform);
        Label("Souls", canvas.transform).gameObject.AddComponent<SoulsText>();
        Label("Jades", canvas.transform).gameObject.AddComponent<JadesText>();
        panel.categoryButtons = Many(6, i =>
        {
            CategoryButton button = Add<CategoryButton>("CategoryButton" + i, panel.transform);
            button.itemsPanel = panel;
            // The id equals the index 0 to 5, and ItemsPanel.ChangeCategory compares it with the
            // chosen category to pick the activated sprites.
            button.id = i;
            button.icon = Add<Image>("Icon", button.transform);
            // The background image sits on the button object itself, while the icon image sits on
            // a child.
            button.bg = button.gameObject.AddComponent<Image>();
            button.normalBg = new Sprite { name = "normalBg" };
            button.activatedBg = new Sprite { name = "activatedBg" };
            button.normalIcon = new Sprite { name = "normalIcon" };
            button.activatedIcon = new Sprite { name = "activatedIcon" };
            return button;
        });

        // The player's figure on the showcase, and the description of a stat played on it.
        Dresser showcase = MakeDresser("Character", panel.transform, true);
        StatDescriptionPopup pop = Popup<StatDescriptionPopup>("StatDescriptionPopup", canvas.transform, true);
        pop.dresser = showcase;
        // The popup takes the showcase's own animation, not a copy of the figure.
        pop.anim = showcase.anim;
        panel.showcase = showcase;
        // There are four slots; ItemsPanel.ShowItem hides any slot beyond the category's stat
        // count.
        panel.stats = Many(4, i =>
        {
            ItemStat stat = Add<ItemStat>("ItemStat" + i, panel.transform);
            stat.icon = stat.gameObject.AddComponent<Image>();
            stat.value = Label("Value", stat.transform);
            stat.pop = pop;
            return stat;
        });
        panel.tierButtons = Many(3, i =>
        {
            TierButton tier = Add<TierButton>("TierButton" + i, panel.transform);
            tier.image = tier.gameObject.AddComponent<Image>();
            // The button at index i shows i + 1, which matches ShowItem activating button
            // item.tier - 1.
            tier.text = Label("Text", tier.transform, (i + 1).ToString());
            tier.lockObj = Label("Lock", tier.transform, "Locked").gameObject;
            return tier;
        });

        // Buying an item other than a weapon: a button and an amount for souls, then for jades.
        panel.buyPopup = Popup<BuyPopup>("BuyPopup", canvas.transform, true);
        panel.buyPopup.buttons = Many(2, i => Add<Button>("BuyButton" + i, panel.buyPopup.transform));
        // Each amount label is a child of its own button, so hiding a button for a zero price
        // hides its amount too.
        panel.buyPopup.amounts = Many(2, i => Label("Amount", panel.buyPopup.buttons[i].transform));
    }
}
