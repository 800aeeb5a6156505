/*
 * Shows the background chosen by SetupManager.backgroundId, either by activating one of several
 * scene objects or by swapping an image sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundPicker : MonoBehaviour {

	public bool isCamera;
	public GameObject[] bgObjects;
	public Sprite[] bgSprites;
	public Image image;

	// Use this for initialization
	public void Start () {
		if (isCamera) {
			for (int a = 0; a < bgObjects.Length; a++) {
				bgObjects[a].SetActive(false);
			}
			bgObjects[SetupManager.backgroundId].SetActive(true);
		} else {
			image.sprite = bgSprites[SetupManager.backgroundId];
		}
	}

	/// <summary>
	/// Refresh only swaps the sprite, whatever isCamera is.
	/// </summary>
	public void Refresh() {
		image.sprite = bgSprites[SetupManager.backgroundId];
	}
}
