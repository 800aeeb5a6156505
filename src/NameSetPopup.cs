/*
 * Closing saves the typed name, or the translated default when the field is empty, to SetupManager
 * and ObscuredPrefs, then opens the duel popup.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class NameSetPopup : PopUp {

	public Text nameText;
	public PopUp duelPopup;
	private void Start()
	{
		
	}


	public override void Close()
	{
		string s = Translator.TranslateText("namelessWarrior");
		if (nameText.text != string.Empty)
		{
			s = nameText.text;
		}
		SetupManager.playerName = s;
		ObscuredPrefs.SetString("name", s);

        base.Close();

		duelPopup.Open();
	}
}
