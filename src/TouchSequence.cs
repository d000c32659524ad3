/*
 * Runs a beat sequence once the player stands on this block. Standing charges a timer up to
 * startTime and whitens the block. On the next even global beat after the timer is full, a marker
 * starts at the block and slides right, jumping to each listed block and firing its BeatBlock
 * every beatCount beats. When the player leaves the ground, the sequence deactivates, the start
 * sound stops, and the flattened marker returns to the block at markerGoBackSpeed. The timer and
 * the isActive and isSequenceActive flags are shared between the collision callback, OnBeat and
 * FixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouchSequence : MonoBehaviour
{
	public List<GameObject> blocks = new List<GameObject>();

	public GameObject sequenceMarker;

	public int beatCount = 8;

	public int beatLength = 24;

	public float startTime = 0.5f;

	public float markerSpeed = 6f;

	public float markerGoBackSpeed = 60f;

	public GameObject StartSequenceSoundPrefab;

	private float timer;

	private int beatIndex;

	private int blockIndex;

	private AudioSource startSequenceSound;

	private bool isActive;

	private bool isSequenceActive;

	private bool activeSoundPlayed;

	private bool goingBack;

	private Color startColor;

	private Vector3 markerStartScale;

	private void Start()
	{
		if (StartSequenceSoundPrefab)
		{
			GameObject soundObject = Object.Instantiate(StartSequenceSoundPrefab);
			soundObject.transform.parent = base.transform;
			soundObject.transform.position = base.transform.position;
			startSequenceSound = soundObject.GetComponent<AudioSource>();
		}
		startColor = GetComponent<Renderer>().material.color;
		markerStartScale = sequenceMarker.transform.localScale;
		Globals.beatMaster.onBeat += OnBeat;
	}

	private void PlaySound(AudioSource source)
	{
		float magnitude = (Camera.main.transform.position - base.transform.position).magnitude;
		// The sound plays only within 50 units of the main camera.
		if (magnitude < 50f)
		{
			source.Play();
		}
	}

	private void OnCollisionStay(Collision coll)
	{
		MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
		// Activation needs the player grounded, above this block's pivot, and the colliding
		// collider's parent to be the player's transform.
		if (!isActive && player.IsOnGround() && player.transform.position.y > base.transform.position.y && coll.collider.transform.parent == Globals.player.transform)
		{
			Activate();
		}
	}

	private void Activate()
	{
		isActive = true;
		activeSoundPlayed = false;
	}

	private void Deactivate()
	{
		isActive = false;
		isSequenceActive = false;
		timer = 0f;
	}

	private void ActivateSequence()
	{
		isSequenceActive = true;
		beatIndex = 0;
		blockIndex = 0;
		sequenceMarker.transform.position = base.transform.position;
		sequenceMarker.transform.localScale = markerStartScale;
	}

	private void OnBeat(int index)
	{
		if (isActive && !activeSoundPlayed)
		{
			if (startSequenceSound)
			{
				PlaySound(startSequenceSound);
			}
			activeSoundPlayed = true;
		}
		// Only even beat indices start the sequence: a timer that fills during beat 5 starts it at
		// beat 6.
		if (!isSequenceActive && timer >= startTime && !(index % 2f != 0f))
		{
			ActivateSequence();
			return;
		}
		if (isSequenceActive)
		{
			beatIndex++;
			// With beatCount 8, block 0 fires 8 beats after the start and block 1 fires at 16.
			// One period after the last block, the sequence ends and the marker goes back.
			if (beatIndex == beatCount)
			{
				beatIndex = 0;
				if (blockIndex < blocks.Count)
				{
					blocks[blockIndex].GetComponent<BeatBlock>().OnBeat();
					sequenceMarker.transform.position = blocks[blockIndex].transform.position;
				}
				blockIndex++;
			}
			if (beatIndex == 0 && blockIndex > blocks.Count)
			{
				isSequenceActive = false;
				sequenceMarker.transform.position = base.transform.position;
			}
		}
	}

	private void FixedUpdate()
	{
		// The check asks only whether the player is grounded, not where, so any jump while active
		// deactivates the block.
		if (isActive && !Globals.player.GetComponent<MyCharacterController>().IsOnGround())
		{
			Deactivate();
			goingBack = true;
			sequenceMarker.transform.localScale = new Vector3(1f, 0.25f, 0.5f);
			if (startSequenceSound)
			{
				startSequenceSound.Stop();
			}
		}
		if (isActive)
		{
			// The timer is capped at startTime, so the InverseLerp in Update holds at full white.
			timer = Mathf.Min(startTime, timer + Time.deltaTime);
		}
		if (isSequenceActive)
		{
			// Between block jumps the marker keeps sliding right at markerSpeed, and the return
			// skips the go-back.
			sequenceMarker.transform.position += Vector3.right * Time.deltaTime * markerSpeed;
			return;
		}
		if (goingBack)
		{
			Vector3 toStart = base.transform.position - sequenceMarker.transform.position;
			float magnitude = toStart.magnitude;
			float step = markerGoBackSpeed * Time.deltaTime;
			// The step is clamped to the remaining distance. The go-back ends, and the scale is
			// restored, once the marker is within 1 unit.
			if (step >= magnitude)
			{
				step = magnitude;
			}
			if (magnitude < 1f)
			{
				goingBack = false;
				sequenceMarker.transform.localScale = markerStartScale;
			}
			sequenceMarker.transform.position += toStart.normalized * step;
		}
	}

	private void Update()
	{
		GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.white, Mathf.InverseLerp(0f, startTime, timer));
	}
}
