/*
 * One reward slot in the pack result view. GotItem records the item id and shows one icon, and a
 * click opens the info popup with that id's translated name and description.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackItemObject : MonoBehaviour {

    public Text amount;
    public GameObject[] itemIcons;

    public bool isItem;
    public string itemId;
    public PopUp itemPopup;
    public Image image;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    public void OnClick()
    {
        // Slots without an id, and hidden slots, ignore clicks.
        if (itemId != null && itemId != string.Empty)
        {
            if (gameObject.activeInHierarchy)
            {
                itemPopup.Open();
                itemPopup.title.text = Translator.TranslateText(itemId + "Name");
                itemPopup.description.text = Translator.TranslateText(itemId + "Description");
            }
        }
    }

    /// <summary>
    /// Shows only the icon at index type; a type outside the array hides all of them.
    /// </summary>
    public void GotItem(int type, string itemId)
    {
        this.itemId = itemId;
        for (int i = 0; i < itemIcons.Length; i++)
        {
            if (i == type)
                itemIcons[i].SetActive(true);
            else
                itemIcons[i].SetActive(false);
        }
    }
}
