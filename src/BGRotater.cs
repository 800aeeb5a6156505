using UnityEngine;

public class BGRotater : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		transform.position = new Vector3(Mathf.Sin(Time.time / 3) * 3f, 0, 0);
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 100f);
	}
}
