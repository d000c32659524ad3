/*
 * Teleports the player to a paired teleporter a set number of beats after they step in, blinking
 * and playing count sounds on the way. OnTriggerEnter arms the countdown through Activate, and
 * OnBeat, driven by Globals.beatMaster, counts down and calls TeleportPlayer at zero.
 * TeleportPlayer moves the player and camera, then gives both teleporters a cooldown so the
 * destination does not send the player straight back. Update fades the material from white back to
 * its start colour after each blink.
 */
using UnityEngine;

public class BeatTeleporter : MonoBehaviour 
{
	public GameObject otherTeleporter;

	private const float blinkTime = 0.10f;
	private bool playerActivated = false;
	private float blinkTimer = 0f;
	private const int teleportCount = 2;
	/// <summary>
	/// With a count of two, the teleport lands on the second beat after activation: beat one drops
	/// the counter to 1 and plays the start sound, and beat two reaches 0 and teleports.
	/// </summary>
	private int teleportCounter = teleportCount;
	/// <summary>
	/// Starts at 0 and FixedUpdate drives it negative, so the "&lt; 0" check in OnTriggerEnter
	/// passes after the first physics step.
	/// </summary>
	private float teleportCooldown = 0f;
	private Color startColor;
	private ScreenFlash teleportFlash;
	private int blinkCount = 0;

	public GameObject teleportCountSoundPrefab;
	public GameObject teleportCountStartSoundPrefab;
	private AudioSource teleportCountSound;
	private AudioSource teleportCountStartSound;
	/// <summary>
	/// Counts the player's colliders inside, so only the first one to enter can start the
	/// countdown.
	/// </summary>
	private int noOfPlayerProbesInside = 0;

	public void SetCoolDown(float coolDown)
	{
		teleportCooldown = coolDown;
	}

	// Use this for initialization
	void Start () 
	{
		Globals.beatMaster.onBeat += OnBeat;

		startColor = GetComponent<Renderer>().material.color;

		teleportFlash = gameObject.AddComponent<ScreenFlash>();
		teleportFlash.flashTime = 0.25f;
		teleportFlash.flashColor = Color.white;

		if (teleportCountSoundPrefab)
		{
			GameObject teleportCountSoundGameObject = (GameObject)Instantiate(teleportCountSoundPrefab);
			teleportCountSoundGameObject.transform.parent = transform;
			teleportCountSoundGameObject.transform.position = transform.position;
			teleportCountSound = teleportCountSoundGameObject.GetComponent<AudioSource>();
		}
		
		if (teleportCountStartSoundPrefab)
		{
			GameObject teleportCountStartSoundGameObject = (GameObject)Instantiate(teleportCountStartSoundPrefab);
			teleportCountStartSoundGameObject.transform.parent = transform;
			teleportCountStartSoundGameObject.transform.position = transform.position;
			teleportCountStartSound = teleportCountStartSoundGameObject.GetComponent<AudioSource>();
		}
	}

	void PlaySound(AudioSource source)
	{
		float distanceFromCamera = (Camera.main.transform.position - transform.position).magnitude;

		// Sounds are skipped when the teleporter is 30 units or more from the main camera.
		if (distanceFromCamera < 30f)
		{
			source.Play();
		}
	}

	void OnBeat(int index)
	{
		if (playerActivated)
		{
			teleportCounter--;
			blinkCount--;

			if (teleportCounter == 1 && teleportCountStartSound)
			{
				PlaySound(teleportCountStartSound);
			}

			// After Activate sets blinkCount to 0, the first beat takes it to -1 and blinks; it is
			// then reset to 4, so later blinks fall on every fourth beat.
			if (blinkCount <= 0)
			{
				blinkTimer = blinkTime;
				blinkCount = 4;
				if (teleportCountSound)
				{
					PlaySound(teleportCountSound);
				}
			}
			if (teleportCounter == 0)
			{
				TeleportPlayer();
			}

		}
	}

	private void TeleportPlayer()
	{
		MyCharacterController playerController = Globals.player.GetComponent<MyCharacterController>();
		playerController.transform.position = otherTeleporter.transform.position;

		Vector3 camPos = Globals.Camera.transform.position;
		// Only x and y follow the destination, so the camera keeps its depth.
		camPos.x = otherTeleporter.transform.position.x;
		camPos.y = otherTeleporter.transform.position.y;
		Globals.Camera.transform.position = camPos;

		teleportFlash.StartFlash();
		playerActivated = false;
		teleportCooldown = 0.5f;
		otherTeleporter.GetComponent<BeatTeleporter>().SetCoolDown(0.5f);
	}
	
	// Update is called once per frame
	void Update ()
	{
		blinkTimer -= Time.deltaTime;
		float colorFrac = 0f;
		if (playerActivated)
		{
			// Each blink resets blinkTimer to 0.1, so colorFrac falls from 1 to 0 over 0.1 s; with
			// 0.05 s left it is 0.5, halfway to white.
			colorFrac = Mathf.InverseLerp(0f, blinkTime, blinkTimer);
		}
		Color lerpColor = Color.Lerp(startColor, Color.white, colorFrac);
		GetComponent<Renderer>().material.color = lerpColor;
	}

	void FixedUpdate()
	{
		teleportCooldown -= Time.deltaTime;
	}

	private void Activate()
	{
		playerActivated = true;
		teleportCounter = teleportCount;
		blinkCount = 0;
	}

	void OnTriggerEnter(Collider coll)
	{
		if (coll.attachedRigidbody && coll.attachedRigidbody.gameObject == Globals.player)
		{
			noOfPlayerProbesInside++;

			if (noOfPlayerProbesInside == 1 && teleportCooldown < 0f)
			{
				Activate();
			}
		}
	}

	void OnTriggerExit(Collider coll)
	{
		if (coll.attachedRigidbody && coll.attachedRigidbody.gameObject == Globals.player)
		{
			noOfPlayerProbesInside--;
		}
	}
}
