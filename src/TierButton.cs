/*
 * Draws a tier button as selected or not by swapping one RGB colour and black between the image
 * and the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TierButton : MonoBehaviour
{
    public Image image;
    public Text text;
    public GameObject lockObj;

    public void Activate(bool isActive)
    {
        if (isActive)
        {
            // When active the fill uses the colour and the text is black; when inactive the two
            // are swapped.
            image.color = new Color(0.72156864f, 0.30588236f, 0);
            text.color = Color.black;
        }
        else
        {
            image.color = Color.black;
            text.color = new Color(0.72156864f, 0.30588236f, 0);
        }
    }
}
