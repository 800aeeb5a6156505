/*
 * Unity component whose Start and Update hooks are empty and do nothing.
 */
using UnityEngine;

public class EnemyKilledText : MonoBehaviour {
	void Start () {
		
	}
	
	void Update () {
		
	}
}
