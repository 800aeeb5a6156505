/*
 * Stat row that opens its description popup for the stored id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemStat : MonoBehaviour {
	public Image icon;
	public Text value;
	public string id;
	public StatDescriptionPopup pop;

	public void OnButtonClick(){
		pop.Open (id);
	}
}
