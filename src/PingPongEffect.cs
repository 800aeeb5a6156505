using UnityEngine;
using UnityEngine.UI;

public class PingPongEffect : MonoBehaviour {

    public float speed;
    public float strength;
    
	// Update is called once per frame
	void Update () {
        transform.localScale = Vector3.one + Vector3.one * Mathf.PingPong(Time.unscaledTime * speed/10f, strength/10f);
	}
}
