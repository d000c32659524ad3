/*
 * Stops three synced audio layers the first time the player enters this trigger. A collider counts
 * as the player when its rigidbody carries the player's MyCharacterController.
 */
using UnityEngine;

public class StopBeat3D : MonoBehaviour {
	public AudioSync layer1Variation;
	public AudioSync beat3D;
	public AudioSync layer1Lasers;

	// Use this for initialization
	void Start () {
	
	}

	bool isTriggered = false;

	// Update is called once per frame
	void Update () {
		
	}

	bool IsCorrectProbe(Collider2D coll)
	{
		if (coll.attachedRigidbody != null && coll.attachedRigidbody.GetComponent<MyCharacterController>() == Globals.player.GetComponent<MyCharacterController>())
			return true;
		else
			return false;
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		// Once triggered, later entries are ignored, so the layers are stopped only once.
		if (isTriggered) return;

		if (IsCorrectProbe(coll))
		{
			layer1Variation.Stop();
			beat3D.Stop();
			layer1Lasers.Stop();
			isTriggered = true;
		}
	}
}
