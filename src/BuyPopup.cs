/*
 * A popup extended with arrays of buttons and amount texts.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class BuyPopup : PopUp {
	
	public Button[] buttons;
	public Text[] amounts;
}
