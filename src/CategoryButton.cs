/*
 * Forwards a press to the items panel, asking it to switch to the category given by this button's
 * id.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class CategoryButton : MonoBehaviour {

	public ItemsPanel itemsPanel;
	public int id;
	public Image icon;
	public Image bg;
	public Sprite normalBg;
	public Sprite activatedBg;
	public Sprite normalIcon;
	public Sprite activatedIcon;

	// Use this for initialization
	void Start () {

	}

	void Update() {
		
	}

	public void ButtonPressed() {
		itemsPanel.ChangeCategory(id);
	}
}
