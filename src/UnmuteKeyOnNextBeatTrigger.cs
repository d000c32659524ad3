/*
 * Starts the key loop muted. When the player enters, it mutes the old key variation at once. On
 * the next beat1 it unmutes the key loop and enables the float-zone key target's updates, once
 * only.
 */
using UnityEngine;

public class UnmuteKeyOnNextBeatTrigger : MonoBehaviour {

	public AudioSource keyAudioLoop;
	public AudioSync variationOldKey;

	public BeatListener beat1;

	public FloatZoneKeyTarget floatZoneKeyTarget;

	void Start () {
		keyAudioLoop.mute = true;
	    beat1.onBeat += OnBeat;
		// Caches the player's collider so IsCorrectProbe can compare by reference without a lookup
		// on each contact.
		playerCollider = Globals.player.GetComponent<MyCharacterController>().colliderObject.GetComponent<Collider2D>();
	}

	// Update is called once per frame
	void Update () {
		
	}

	bool IsCorrectProbe(Collider2D coll)
	{
		if (coll == playerCollider)
			return true;
		else
			return false;
	}

	bool triggerEntered = false;

	void OnTriggerEnter2D(Collider2D coll)
	{
		if (IsCorrectProbe(coll))
		{
			OnPlayerEntered();
		}
	}

	Collider2D playerCollider;

	void OnPlayerEntered()
	{
		triggerEntered = true;
		// The old variation is muted on entry, not on the beat, so it stops right away.
		variationOldKey.Mute();
	}

	bool isDone = false;

	void OnBeat()
	{
		if (isDone) return;

		if (triggerEntered)
		{
			keyAudioLoop.mute = false;
			floatZoneKeyTarget.EnableKeyTargetUpdate();
			isDone = true;
		}
	}
}
