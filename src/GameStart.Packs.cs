/*
 * Builds the packs scene. It makes a panel with an audio source and clip, the shop popup, a
 * buy-pack popup and one item popup shared by every pack item. The number of pack buttons and
 * small pack items is read from SetupManager.data, so that data must be loaded before this scene
 * is built. PackItem builds one item slot. Settings builds the settings popup used by the survival
 * scene and the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void Packs()
    {
        GameObject canvas = Obj("Packs");
        PacksPanel panel = Add<PacksPanel>("PacksPanel", canvas.transform);
        panel.audioSource = panel.gameObject.AddComponent<AudioSource>();
        panel.packOpenedClip = new AudioClip();
        // Unlike the main menu, this line has no fallback, so ShopManager.instance must already be
        // set when this scene is built.
        panel.shopPopUp = ShopManager.instance.popup;
        panel.buyPackPopup = Popup<PopUp>("BuyPackPopup", canvas.transform, true);
        PopUp itemPopup = Popup<PopUp>("ItemPopup", canvas.transform, true);

        // There is one button for each entry of SetupManager.data.packs; an empty list gives no
        // buttons.
        panel.packButtons = Many(SetupManager.data.packs.Count, i =>
        {
            PackButton button = Add<PackButton>("PackButton" + i, panel.transform);
            button.priceText = Label("Price", button.transform);
            button.amountText = Label("Amount", button.transform);
            return button;
        });

        // Jade at 0, the stones from 1, the won item at 12 with its skin, cape and pose icons.
        panel.packItemsCanvas = Obj("PackItems", panel.transform).AddComponent<CanvasGroup>();
        // Thirteen large items sit under a canvas group, so all of them can be faded together.
        panel.packItems = Many(13, i => PackItem("PackItem" + i, panel.packItemsCanvas.transform, itemPopup));
        panel.packItems[12].itemIcons = new[] { Obj("SkinIcon", panel.packItems[12].transform), Obj("CapeIcon", panel.packItems[12].transform), Obj("PoseIcon", panel.packItems[12].transform) };
        Transform small = Obj("SmallPackItems", panel.transform).transform;
        // There is one small item for each entry of SetupManager.data.packItems.
        panel.smallPackItems = Many(SetupManager.data.packItems.Count, i => PackItem("SmallPackItem" + i, small, itemPopup));
    }

    static PackItemObject PackItem(string name, Transform parent, PopUp itemPopup)
    {
        PackItemObject item = Add<PackItemObject>(name, parent);
        item.amount = Label("Amount", item.transform);
        // The image sits on the item's own object, while the amount label is a child.
        item.image = item.gameObject.AddComponent<Image>();
        item.itemPopup = itemPopup;
        return item;
    }

    // The settings popup with its four on/off texts.
    static SettingsMenu Settings(Transform parent)
    {
        // The popup is not titled, so it gets no title or description labels.
        SettingsMenu settings = Popup<SettingsMenu>("SettingsMenu", parent);
        settings.sound = Label("Sound", settings.transform);
        settings.music = Label("Music", settings.transform);
        settings.rangeMarkers = Label("RangeMarkers", settings.transform);
        settings.blood = Label("Blood", settings.transform);
        return settings;
    }
}
