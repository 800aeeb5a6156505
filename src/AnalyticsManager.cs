using UnityEngine;

public class AnalyticsManager : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}

	void Event() {

	}
}
