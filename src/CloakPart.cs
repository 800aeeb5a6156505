using UnityEngine;

public class CloakPart : MonoBehaviour {
    public Transform parent;
    public Transform cloak;
    public Vector3 offset;
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        if(parent != null)
            gameObject.transform.position = Vector3.Lerp(transform.position, parent.position + new Vector3(Mathf.PingPong(Time.time / 20f, 0.04f) - cloak.transform.localScale.x * offset.x, offset.y, 0), Time.deltaTime * 30);
	}
}
