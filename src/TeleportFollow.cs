/*
 * Each physics step, copies the player's 2D velocity onto this Rigidbody, with z set to zero.
 */
using UnityEngine;

public class TeleportFollow : MonoBehaviour {

	void Start () {
	}
	
	void FixedUpdate () {
        GetComponent<Rigidbody>().velocity = Globals.player.GetComponent<Rigidbody2D>().velocity;
	}
}
