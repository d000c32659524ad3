/*
 * Swaps two beat tracks while the player is inside this trigger. On each beat the player spends
 * inside, beatToMute is muted and the optional beatToUNMute is unmuted. If the player dies inside,
 * beatToMute is restored on respawn and beatToUNMute is muted again. The player is matched by its
 * collider object's Collider2D, cached in Start.
 */
using UnityEngine;

public class MuteBeatInBallsSection : MonoBehaviour {
	public AudioSource beatToMute;
	public AudioSource beatToUNMute;

	MyCharacterController player;
	Collider2D playerCollider;

	bool resumeBeat = false;

	void Start () {
		GetComponent<BeatListener>().onBeat += OnBeat;
		player = Globals.player.GetComponent<MyCharacterController>();
		playerCollider = player.colliderObject.GetComponent<Collider2D>();
		player.Killed += OnKill;
		player.Respawned += OnRespawn;
	}

	void OnKill()
	{
		if (playerInside)
		{
			resumeBeat = true;
			// beatToUNMute is optional; Unity's implicit bool conversion skips it when unassigned.
			if (beatToUNMute)
				beatToUNMute.mute = false;
		}
	}

	void OnRespawn()
	{
		// resumeBeat is set only by a death inside the zone, so deaths elsewhere leave the tracks
		// as they are.
		if (resumeBeat)
		{
			beatToMute.mute = false;
			resumeBeat = false;

			if (beatToUNMute)
				beatToUNMute.mute = true;
		}
	}

	void OnBeat()
	{
		if (playerInside)
		{
			beatToMute.mute = true;
			
			if (beatToUNMute)
				beatToUNMute.mute = false;
		}
	}
	
	bool playerInside = false;
	void OnTriggerEnter2D(Collider2D coll)
	{
		if (coll == playerCollider)
		{
			playerInside = true;
		}
	}
	void OnTriggerExit2D(Collider2D coll)
	{
		if (coll == playerCollider)
		{
			playerInside = false;
		}
	}
	
	// Update is called once per frame
	void Update () {

	}
}
