/*
 * Forwards open and buy clicks to its panel together with its index; PacksPanel.Start assigns
 * both.
 */
using UnityEngine;
using UnityEngine.UI;


public class PackButton : MonoBehaviour {

    public Text priceText;
    public Text amountText;
    public PacksPanel panel;
    public int index;

    public void OnOpen()
    {
        panel.OpenPack(index);
    }
    public void OnBuy()
    {
        panel.BuyPack(index);
    }
}
