/*
 * Fills HUD bars from the player's ability timers while the player is alive: type 0 shows
 * lightning cooldown, and type 1 shows slow-time cooldown plus a bar for the active slow.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class CooldownTimer : MonoBehaviour {

	public int type;
	public Image fill;
	public Image fillSlow;

	void Update () {
		if (CharacterController.player.state != CharacterController.States.Dead){
			if (type == 0) {
				if (SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(2) > 0) {
					// With a cooldown of 10 and the next proc 4 seconds away, the fill is 1 - 4/10
					// = 0.6.
					fill.fillAmount = 1 - (CharacterController.player.lightningProcTime - Time.time) / CharacterController.player.lightningCooldown;
				} else {
					fill.fillAmount = 0;
				}
			} else if (type == 1) {
				if (SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(3) > 0) {
					fill.fillAmount = 1 - (CharacterController.player.slowTimeProcTime - Time.time) / CharacterController.player.slowTimeCooldown;
					if (CharacterController.player.slowTimeProccedTime == 0) {
						fillSlow.fillAmount = 0;
					} else {
						fillSlow.fillAmount = (Time.time - CharacterController.player.slowTimeProccedTime) / 7f;
					}
				} else {
					// Type 1 hides itself when the equipped item lacks stat 3.
					gameObject.SetActive(false);
				}
			}
		}
	}
}
