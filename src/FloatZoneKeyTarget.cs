/*
 * Start subscribes to three beat listeners and to the key's pickup and use events. The beat
 * handlers and the respawn handler do nothing until EnableKeyTargetUpdate is called, while the
 * pickup and use handlers run regardless. currentIndex is shared: the warp beat advances it and
 * the move beat lifts the key above the matching target. Update uses a timer to set the key's
 * move-speed override back to zero after each move beat.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves the uncollected key between three targets on beats, and handles the sound layers on pickup
/// and use; beat handling waits for EnableKeyTargetUpdate.
/// </summary>
public class FloatZoneKeyTarget : MonoBehaviour 
{
	public GateKey key;

	public BeatListener warpBeat;

	public List<Transform> targets;

	public BeatListener moveBeat;

	public AudioSource moveTestSound;
	public Transform keyTarget;

	private const float stillTime = 0.35f;

	public Transform upPos;

	public BeatListener muteKeyAfterPickupBeat;


	public AudioSource muteThisTrackOnPickup;
	public AudioSource stopThisSoundOnPickup;

	private AudioSource keyCollectedLoopSound;
	private AudioSync audioSync_muteThisTrackInPickup;

	private bool isEnabled = false;

	public void EnableKeyTargetUpdate()
	{
		isEnabled = true;
	}
	// Use this for initialization
	void Start () 
	{
		warpBeat.onBeat += OnWarpBeat;

		moveBeat.onBeat += OnMoveBeat;

		muteKeyAfterPickupBeat.onBeat += OnMuteKey;

		key.keyCollectedEvent += OnKeyPickup;
		key.keyUsedEvent += OnKeyUse;

		MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += PlayerRespawned;

		keyCollectedLoopSound = key.collectedLoopSound.GetComponent<AudioSource>();

		audioSync_muteThisTrackInPickup = muteThisTrackOnPickup.GetComponent<AudioSync>();
	}

	void OnMuteKey()
	{
		if (!isEnabled)
		{
			return;
		}

		if (key.IsKeyCollected())
		{
			keyCollectedLoopSound.mute = true;
		}
	}

	void OnKeyPickup()
	{
		//fade out this track at key pickup audio sync
		audioSync_muteThisTrackInPickup.Mute();

		//stop this sound
		stopThisSoundOnPickup.Stop();
	}

	void OnKeyUse()
	{
		muteThisTrackOnPickup.Stop();
	}

	

	void PlayerRespawned()
	{
		if (!isEnabled)
		{
			return;
		}

		if (key.IsKeyCollected() || key.IsKeyInUse())
		{
			return;
		}

		// This undoes OnMuteKey for a key that is neither collected nor in use, and fades this
		// track back in.
		keyCollectedLoopSound.mute = false;

		

		//fade in this track at key pickup audio sync
		audioSync_muteThisTrackInPickup.UnMute();
	}

	/// <summary>
	/// The index ping-pongs over the first three targets; starting at 1, the sequence is 2, 1, 0,
	/// 1, 2.
	/// </summary>
	int currentIndex = 1;
	int sign = 1;
	void OnWarpBeat()
	{

		if (!isEnabled)
		{
			return;
		}

		if (key.IsKeyCollected() || key.IsKeyInUse())
		{
			return;
		}

		if (currentIndex == 2)
		{
			sign = -1;
		}
		else if (currentIndex == 0)
		{
			sign = 1;
		}
		currentIndex = currentIndex + sign;

		// keyTarget takes the full target position, but only the x of the key itself changes.
		keyTarget.position = targets[currentIndex].position;

		Vector3 keyPos = key.transform.position;
		keyPos.x = targets[currentIndex].position.x;
		key.transform.position = keyPos;
	}	

	bool moveSet = false;
	float timer = stillTime;
	void OnMoveBeat()
	{

		if (!isEnabled)
		{
			return;
		}

		if (key.IsKeyCollected() || key.IsKeyInUse())
		{
			return;
		}

		moveSet = true;

		if (moveTestSound)
		{
			moveTestSound.Play();
		}

		// Puts the key 6 units above the current target and sets a near-zero speed override, which
		// Update clears after stillTime.
		key.transform.position = targets[currentIndex].position + Vector3.up * 6.0f;
		key.overridedMoveSpeed = 0.000001f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Once the key is collected, the override is held at zero every frame.
		if (key.IsKeyCollected() && key.overridedMoveSpeed != 0.0f)
		{
			key.overridedMoveSpeed = 0.0f;
		}

		// A second move beat before the timer runs out does not reset the timer, so the override
		// still clears 0.35 s after the first beat.
		if (moveSet)
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				timer = stillTime;
				moveSet = false;

				key.overridedMoveSpeed = 0.0f;
			}
		}
	}
}
