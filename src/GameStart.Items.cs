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
        panel.categoryButtons = Many(6, i =>
        {
            CategoryButton button = Add<CategoryButton>("CategoryButton" + i, panel.transform);
            button.itemsPanel = panel;
            button.id = i;
            button.icon = Add<Image>("Icon", button.transform);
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
        pop.anim = showcase.anim;
        foreach (string id in new[] { "shock", "slowTime", "block" })
        {
            ItemStat stat = Add<ItemStat>("ItemStat" + id, panel.transform);
            stat.icon = stat.gameObject.AddComponent<Image>();
            stat.value = Label("Value", stat.transform);
            stat.id = id;
            stat.pop = pop;
        }
    }
}
