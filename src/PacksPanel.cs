/*
 * Pack shop and opening screen. Start binds each pack button to its pack data and loads the stone
 * sprites. OpenPack either opens an owned pack or falls back to BuyPack, whose popup leads to
 * PackBought, which spends jade. PackOpened rolls buff stones, upgrade stones, jade and a possible
 * cosmetic item, shows them and credits them. packItems is offset by one: slot 0 shows jade, slot
 * i+1 shows pack item i, and slot 12 shows the dropped item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using GooglePlayGames;

public class PacksPanel : MonoBehaviour {

    
    public PackButton[] packButtons;
    public PopUp buyPackPopup;
    public PopUp shopPopUp;
    public PackItemObject[] smallPackItems;

    public AudioSource audioSource;
    public AudioClip packOpenedClip;

	public PackItemObject[] packItems;

    public CanvasGroup packItemsCanvas;

    public bool packOpened;
    public int selectedPack;

    // Use this for initialization
    void Start () {
        packItemsCanvas.alpha = 0;
		for (int i = 0; i < packButtons.Length; i++)
        {            
            packButtons[i].amountText.text = SetupManager.data.packs[i].amount.ToString();
            packButtons[i].index = i;
            packButtons[i].panel = this;
            // A zero price leaves the price text as it was set in the scene.
            if (SetupManager.data.packs[i].price != 0)
            {
                packButtons[i].priceText.text = SetupManager.data.packs[i].price.ToString();
            }
        }
		for (int i = 0; i < packItems.Length; i++) {
			packItems[i].gameObject.SetActive (false);
		}
		// Needs packItems to have one more entry than the pack item data, and smallPackItems to
		// have at least as many entries as that data.
		for (int i = 0; i < SetupManager.data.packItems.Count; i++) {
			packItems [i + 1].itemId = SetupManager.data.packItems [i].id;
			packItems [i + 1].image.sprite = Resources.Load<Sprite> ("Graphics/Stones/" + packItems [i + 1].itemId);
			packItems [i + 1].image.SetNativeSize ();
			smallPackItems [i].image.sprite = Resources.Load<Sprite> ("Graphics/Stones/" + SetupManager.data.packItems [i].id+"Small");
			smallPackItems [i].image.SetNativeSize ();
		}
	}
  
    public void OpenPack(int index)
    {
        if (SetupManager.data.packs[index].amount > 0)
        {
            selectedPack = index;
            // Rewards are rolled only when the pack's Open call succeeds.
            if (SetupManager.data.packs[index].Open())
            {
                PackOpened();
                
            }
        }
        else
        {
            BuyPack(index);
        }
    }

    public void PackOpened()
    {
        packItemsCanvas.alpha = 0;
        packOpened = true;
        audioSource.clip = packOpenedClip;
        audioSource.Play();
        // amounts is indexed like SetupManager.data.packItems: entries 0–2 are buff stones and the
        // rest are upgrade stones.
        int[] amounts = new int[SetupManager.data.packItems.Count];
        for (int i = 0; i < packItems.Length; i++)
        {
            packItems[i].gameObject.SetActive(false);
        }
        // Keeps buffStoneAmount of the three buff stones by removing the others at random. An
        // amount of 2 removes one, so two stones get buffStoneStackAmount each; the amount must
        // lie in 0–3.
        List<int> list = new List<int> { 0, 1, 2 };
        int reduceAmount = 3 - SetupManager.data.packs[selectedPack].buffStoneAmount;
        for (int i = 0; i < reduceAmount; i++)
            list.RemoveAt(UnityEngine.Random.Range(0, list.Count));
        for (int i = 0; i < list.Count; i++)
        {
            amounts[list[i]] = SetupManager.data.packs[selectedPack].buffStoneStackAmount;
        }

        list.Clear();
        for (int i = 3; i < SetupManager.data.packItems.Count; i++)
            list.Add(i);
        // The same draw for upgrade stones: with 11 pack items there are 8 upgrade entries, and an
        // upgradeStoneAmount of 3 removes 5 of them at random.
        reduceAmount = SetupManager.data.packItems.Count - 3 - SetupManager.data.packs[selectedPack].upgradeStoneAmount;
        for (int i = 0; i < reduceAmount; i++)
            list.RemoveAt(UnityEngine.Random.Range(0, list.Count));
        for (int i = 0; i < list.Count; i++)
        {
            amounts[list[i]] = SetupManager.data.packs[selectedPack].upgradeStoneStackAmount;
        }

        // Only stones with a nonzero amount are shown, in slot i+1, and credited.
        for (int i = 0; i < amounts.Length; i++)
        {
            if (amounts[i] > 0)
            {
                packItems[i + 1].gameObject.SetActive(true);
                packItems[i + 1].amount.text = amounts[i].ToString();
                packItems[i + 1].itemId = SetupManager.data.packItems[i].id;
                SetupManager.data.packItems[i].Gain(amounts[i]);
            }
        }

        packItems[0].gameObject.SetActive(true);
        int jadeAmount = 0;
        // Integer Random.Range excludes its upper bound. With lowMinJade 10 and highMaxJade 50, a
        // high roll gives 10–49 jade and a low roll gives 1–9.
        float rnd = UnityEngine.Random.Range(0f, 1f);
        if (rnd < SetupManager.data.packs[selectedPack].highJadeChance)
        {
            jadeAmount = UnityEngine.Random.Range(SetupManager.data.packs[selectedPack].lowMinJade, SetupManager.data.packs[selectedPack].highMaxJade);
        }
        else
        {
            jadeAmount = UnityEngine.Random.Range(1, SetupManager.data.packs[selectedPack].lowMinJade);
        }
        packItems[0].amount.text = jadeAmount.ToString();
        EconomyManager.GetInstance().GainJade(jadeAmount);

        rnd = UnityEngine.Random.Range(0f, 1f);
        List<SetupManager.Item> bag = new List<SetupManager.Item>();
        // The item drop pool holds unbought tier-0 items of categories 3–5. It leaves out capes
        // longer than the pack's capeLength, and special skins unless the pack allows them.
        if (rnd <= SetupManager.data.packs[selectedPack].itemDropChance)
        {
            for (int i = 3; i < 6; i++)
            {
                for (int j = 0; j < SetupManager.data.itemCategories[i].tier[0].Count; j++)
                {
                    var item = SetupManager.data.itemCategories[i].tier[0][j];
                    bool canAdd = true;
                    if (item.purchaseState == SetupManager.Item.PurchaseState.None)
                    {
						if (item.categoryIndex==3) {
							if (item.length > SetupManager.data.packs[selectedPack].capeLength) {
								canAdd = false;
							}
						}							
						else if (item.categoryIndex==4) {
							if (item.isSpecial && !SetupManager.data.packs[selectedPack].specialSkin) {
								canAdd = false;
							}
						}
						if (canAdd) {
							bag.Add (item);
						}
                    }
                }
            }
        }

        // One pooled item is picked at random. Its icon index is 0 for skins, 1 for capes and 2
        // for victory poses, and it is shown in slot 12 before Buy is called.
        if (bag.Count > 0)
        {
            var item = bag[UnityEngine.Random.Range(0, bag.Count)];
            int type = 0;
            if (item.categoryIndex == 4)
            {
                type = 0;
            }
            else if (item.categoryIndex == 3)
            {
                type = 1;
            }
            else if (item.categoryIndex == 5)
            {
                type = 2;
            }
            packItems[12].gameObject.SetActive(true);
            packItems[12].GotItem(type, item.id);
            item.Buy();
        }
    }
    public void BuyPack(int index)
    {
		// Pack 3 has no purchase popup. For the other packs, the pack is remembered for
		// PackBought.
		if (index != 3) {
			buyPackPopup.Open ();
			buyPackPopup.title.text = Translator.TranslateText ("buyFor") + " " + SetupManager.data.packs [index].price + " " + Translator.TranslateText ("jades");
			if (index == 0) {
				buyPackPopup.description.text = "2 random buff stones x1\n3 random upgrade stones x1";
			} else if (index == 1) {
				buyPackPopup.description.text = "2 random buff stones x3\n4 random upgrade stones x5\n%25 chance to get basic cloaks/skins/victory poses";
			} else if (index == 2) {
				buyPackPopup.description.text = "All 3 buff stones x10\n6 random upgrade stones x20\n%100 chance to get basic+advanced cloaks/skins/victory poses";
			}
			selectedPack = index;
		}
    }
    public void PackBought() {
        // If there is not enough jade, the shop opens instead of a pack being added.
        if(EconomyManager.GetInstance().TryBuyWithJade(SetupManager.data.packs[selectedPack].price))
        {
            SetupManager.data.packs[selectedPack].Gain(1);
        }
        else
        {
            ShopManager.instance.popup.Open();
        }
    }

	/// <summary>
	/// Counts are copied every frame so they follow any change. After a pack opens, the results
	/// fade in at one alpha unit per second of scaled time.
	/// </summary>
	public void Update() {
        for (int i = 0; i < smallPackItems.Length; i++)
        {
            smallPackItems[i].amount.text = SetupManager.data.packItems[i].amount.ToString();
        }
        for (int i = 0; i < packButtons.Length; i++)
        {
            packButtons[i].amountText.text = SetupManager.data.packs[i].amount.ToString();
        }
        if (packOpened && packItemsCanvas.alpha != 1)
            packItemsCanvas.alpha += Time.deltaTime;
    }

    public void ShopClicked()
    {
        ShopManager.instance.popup.Open();
    }

    public void BackButtonPressed()
    {
        SceneLoader.instance.LoadScene(0);
    }
}
