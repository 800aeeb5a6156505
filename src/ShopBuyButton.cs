/*
 * Sends its product id to the shop manager when pressed; the display fields are not used by this
 * class's own code.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopBuyButton : MonoBehaviour
{
    public ShopManager manager;

    public string id;


    public GameObject discountObject;
    public Text discountText;

    public Text jadeAmountText;
    public Text priceText;

    public Image image;

    public Sprite[] sprites;

    public void BuyButtonPressed()
    {
        manager.BuyProductID(id);
    }
}
