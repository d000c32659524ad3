/*
 * Runs a two-step audio change that starts when the player enters this trigger. On the first beat1
 * after entry it mutes layer1 and unmutes beatKey and beat3D. On the first beat2 after that it
 * stops fadeInBeatSound. Each step runs once.
 */
using UnityEngine;

public class Enable4on4Trigger : MonoBehaviour {

	public BeatListener beat1;
	public BeatListener beat2;

	public AudioSync layer1;
	public AudioSync beatKey;
	public AudioSync beat3D;

	public AudioSync fadeInBeatSound;

	bool beat1Executed = false;
	bool beat2Executed = false;

	bool triggerEntered = false;

	void Start () {
	    beat1.onBeat += OnBeat1;
		beat2.onBeat += OnBeat2;
	}

	void OnBeat1()
	{
		// The executed flags make each step one-shot; beat2 only acts once beat1 has done its
		// work.
		if (beat1Executed) return;

		if (triggerEntered)
		{
			layer1.Mute();
			beatKey.UnMute();
			beat3D.UnMute();
			beat1Executed = true;
		}
	}

	void OnBeat2()
	{
		if (beat2Executed) return;

		if (beat1Executed)
		{
			fadeInBeatSound.Stop();
			beat2Executed = true;
		}
	}


	bool IsCorrectProbe(Collider2D coll)
	{
		// Colliders without a rigidbody are rejected. Otherwise the controller on the rigidbody is
		// compared with the player's controller.
		if (coll.attachedRigidbody != null && coll.attachedRigidbody.GetComponent<MyCharacterController>() == Globals.player.GetComponent<MyCharacterController>())
			return true;
		else
			return false;
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if (IsCorrectProbe(coll))
		{
			triggerEntered = true;
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
