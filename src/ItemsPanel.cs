using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The items screen: lists the items of the chosen category and marks that category's button.
/// </summary>
public class ItemsPanel : MonoBehaviour
{
    public CategoryButton[] categoryButtons;
    public Text itemsText;
    public int category;

    void Start()
    {
        ChangeCategory(0);
    }

    public void ChangeCategory(int id)
    {
        category = id;
        foreach (CategoryButton button in categoryButtons)
        {
            bool active = button.id == id;
            button.bg.sprite = active ? button.activatedBg : button.normalBg;
            button.icon.sprite = active ? button.activatedIcon : button.normalIcon;
        }

        string names = string.Empty;
        foreach (SetupManager.Item item in SetupManager.data.itemCategories[id].items)
        {
            names += Translator.TranslateText(item.id + "Name") + "\n";
        }
        itemsText.text = names.TrimEnd('\n');
    }
}
