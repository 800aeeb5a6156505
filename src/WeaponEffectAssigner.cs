/*
 * Applies an effect id to a renderer: it sets the material at that index, disables all three
 * effect components, then enables only the one the id selects.
 */
using UnityEngine;

public class WeaponEffectAssigner : MonoBehaviour {

	public _2dxFX_Shiny_Reflect shinyEffect;
	public _2dxFX_GoldFX shinyEffect2;
	public _2dxFX_Lightning lightningEffect;
	public Material[] materials;
	public Renderer renderer;

	// Use this for initialization
	public void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {
	
	}

	public void AssignEffect(int effectId) {
		renderer.sharedMaterial = materials[effectId];
		shinyEffect.enabled = false;
		shinyEffect2.enabled = false;
		lightningEffect.enabled = false;
		// Any other id, such as 0, keeps just the material with no effect on.
		switch(effectId) {
		case 1:
			shinyEffect.renderer = renderer;
			shinyEffect.enabled = true;
			break;
		case 2:
			shinyEffect2.renderer = renderer;
			shinyEffect2.enabled = true;
			break;
		case 3:
			lightningEffect.renderer = renderer;
			lightningEffect.enabled = true;
			break;
		}
	}
}
