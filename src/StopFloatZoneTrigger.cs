/*
 * Runs a three-stage sequence. Player entry into the trigger marks it entered. The next beat1
 * disables the float zone. The next beat2 after that plays the close-walls sound, stops the end
 * sound and its reverse layer, and switches music from layer 4 to the menu layer. The flags make
 * each stage happen once, in that order.
 */
using UnityEngine;

public class StopFloatZoneTrigger : MonoBehaviour {
	
	public FloatZone floatZone;
	public BeatListener beat1;
	public BeatListener beat2;

	public AudioSource closeWallsSound;

	public AudioSource endSound;
	public AudioSyncLayer endSoundReverseLayer;

	public AudioSyncLayer musicLayerMenu;
	public AudioSyncLayer musicLayer4;

	bool triggerEntered = false;
	bool zoneDisabled = false;
	bool isDone = false;

	void Start () {
	    beat1.onBeat += OnBeat1;
		beat2.onBeat += OnBeat2;
	}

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
		if (IsCorrectProbe(coll))
		{
			triggerEntered = true;
		}
	}

	/// <summary>
	/// Entry alone changes nothing; the zone is disabled on the next beat1, keeping the change on
	/// the beat.
	/// </summary>
	void OnBeat1()
	{
		if (zoneDisabled) return;

		if (triggerEntered)
		{
			floatZone.DisableZone();
			zoneDisabled = true;
		}
	}

	void OnBeat2()
	{
		if (isDone) return;

		// beat2 waits until the zone has been disabled, so the audio swap cannot come before it.
		if (zoneDisabled)
		{
			closeWallsSound.Play();
			endSound.Stop();
			endSoundReverseLayer.Stop();
			musicLayerMenu.Play();
			musicLayer4.Stop();
			isDone = true;
		}
	}
}
