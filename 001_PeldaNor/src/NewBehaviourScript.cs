/*
 * Empty MonoBehaviour: its Start and Update callbacks do nothing.
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
