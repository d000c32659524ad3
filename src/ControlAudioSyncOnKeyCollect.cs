/*
 * Mutes a chosen AudioSync when a gate key is collected and can unmute it when the player
 * respawns, as set by the inspector flags.
 */
using UnityEngine;

public class ControlAudioSyncOnKeyCollect : MonoBehaviour {

	public AudioSync audioSync;
	public GateKey key;

	public bool muteOnCollect;
	public bool unmuteOnRespawn;
	public bool dontUnmuteIfKey;

	MyCharacterController player;

	// Use this for initialization
	void Start () {
		player = Globals.player.GetComponent<MyCharacterController> ();
		key.keyCollectedEvent += HandleKeyCollected;
		player.Respawned += HandleRespawn;
	}

	void HandleRespawn()
	{
		if (unmuteOnRespawn) {
			// With dontUnmuteIfKey set, a respawn while the player still holds a key leaves the
			// sound muted.
			if (!dontUnmuteIfKey || !player.HasKey ()) {
				audioSync.UnMute ();
			}
		}
	}

	void HandleKeyCollected()
	{
		if (muteOnCollect) {
			audioSync.Mute ();
		}
	}

}
