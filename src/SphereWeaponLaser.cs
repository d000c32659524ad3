/*
 * A floating laser orb descends into the scene once the player is within 12 units horizontally, is
 * collected when a living player touches it, and then hovers beside the player. A slow beat
 * listener alternates two phases. On one beat the orb starts charging if the conditions hold. On
 * the next beat it sphere-casts along its up axis, stretches the beam graphic to the hit distance,
 * and notifies hit or miss listeners and any IWeaponLaserReceiver on the struck object. Each
 * frame, Update moves the orb, fades the beam through laserFraction and tints the model by
 * aimFraction or by the collection blink.
 */
using UnityEngine;

public class SphereWeaponLaser : Weapon
{
	public delegate void WeaponEvent();
	public delegate void WeaponEventBool( bool charging );

	public GameObject idleTarget;
	public BeatListener shootBeatSlow;
	public Animation animationNode;
	public GameObject gfxLaser;
	public AnimationCurve laserWidthAnimation;
	public GameObject pickUpSoundPrefab;
	public GameObject collectedLoopSound;
	public AudioSource chargeSound;
	public AudioSyncLayer shootSoundLayer;
	public AudioSource shootAudioToPitch;
	public Transform enterSceneTarget;
	public AnimationCurve enterSceneSpeedCurve;

	public Transform arenaEnterPos;

	/// <summary>
	/// Set only by Collect and never cleared here; it switches movement from the scene-entry path
	/// to the follow path.
	/// </summary>
	private bool weaponCollected;
	private bool aimActive;
	/// <summary>
	/// Ramps between 0 and 1 at 2 per second while charging; it pulls the orb toward the player and
	/// brightens the model.
	/// </summary>
	private float aimFraction;
	private Vector3 startPos;
	private Vector3 target;
	private Vector3 shootPos;
	private float startRotation;
	private bool useCounterStarted;
	private AudioSource pickUpSound;
	private AudioSource collectedSoundLoop;
	private Color startLaserColor;
	/// <summary>
	/// Grows only in UpdateFollowState, so it counts seconds since collection; charging waits until
	/// it passes 1.
	/// </summary>
	private float weaponCollectedTime;
	private float laserBeamStartWidth;
	private float collectBlink;
	private bool playPickUpSound;
	/// <summary>
	/// Flips on every slow beat, so charging and firing fall on alternate slow beats.
	/// </summary>
	private bool aimBeatOn;
	private bool weaponFinished;
	/// <summary>
	/// Set to 1 by each shot and lowered by deltaTime every frame; it drives beam alpha and width,
	/// and while it is at or above 0.5 the orb is held near its firing spot.
	/// </summary>
	private float laserFraction;
	/// <summary>
	/// Eases between -1 and 1 toward the player's facing and scales floatOffset.x, moving the hover
	/// spot to the side the player faces.
	/// </summary>
	private float facingFraction;
	/// <summary>
	/// Rises from 0 to 1 over one second after collection or respawn and scales the follow speed,
	/// so the orb starts trailing gently.
	/// </summary>
	private float followStartUp;
	private bool skipNextShoot;
	private bool enterScene;
	private float enterTimer;

	public Vector2 floatOffset = new Vector2(1f, 1f);

	public float afterUseMaxDistanceScale = 0.5f;

	private int useAnimationBeatCounter = 2;

	public event WeaponEvent hitEvent;
	public event WeaponEvent missEvent;
	public event WeaponEventBool preShotEvent;


	private void Start()
	{
		MyCharacterController controller = Globals.player.GetComponent<MyCharacterController>();
		controller.Respawned += new MyCharacterController.PlayerKilledHandler( OnRespawned );
		startPos = transform.position;

		// The priority beat times the pickup sound; the slow beat drives charge and fire.
		Globals.beatMaster.onBeatPriority += OnBeat;
		shootBeatSlow.onBeat += OnSlowShootBeat;


		if (idleTarget == null)
		{
			idleTarget = gameObject;
		}

		if (pickUpSoundPrefab)
		{
			GameObject pickUpSoundObj = GameObject.Instantiate(pickUpSoundPrefab);
			pickUpSoundObj.transform.parent = transform;
			pickUpSoundObj.transform.position = transform.position;
			pickUpSound = pickUpSoundObj.GetComponent<AudioSource>();
		}

		animationNode[animationNode.clip.name].speed = 2f;

		startLaserColor = gfxLaser.GetComponent<Renderer>().material.color;

		startPos = transform.position;
		// The beam's initial X scale is the reference width for both the cast radius and the width
		// animation.
		laserBeamStartWidth = gfxLaser.transform.localScale.x;

		if (collectedLoopSound)
		{
			collectedSoundLoop = collectedLoopSound.GetComponent<AudioSource>();
		}
	}

	private void PlaySound(AudioSource source)
	{
		float distance = (Globals.player.transform.position - transform.position).magnitude;
		// Sounds more than 30 units from the player are not played.
		if (distance < 30f)

		{
			source.Play();
		}
	}

	/// <summary>
	/// Stops further charge and fire cycles and hides every renderer under the animation node;
	/// movement carries on.
	/// </summary>
	public void WeaponFinished()
	{
		weaponFinished = true;
		foreach (var curRenderer in animationNode.GetComponentsInChildren<Renderer>())
		{
			curRenderer.enabled = false;
		}
	}
	private void OnSlowShootBeat()
	{
		if (weaponFinished)
			return;

		if (!aimBeatOn)
		{
			aimBeatOn = true;
			// A charge needs collection, more than one second since then, and the orb to the right
			// of arenaEnterPos. A collected orb that fails the other checks still raises
			// preShotEvent(false).
			if (skipNextShoot)
			{
				skipNextShoot = false;
			}
			else if (weaponCollected && weaponCollectedTime > 1f && transform.position.x > arenaEnterPos.position.x)
			{
				aimActive = true;
				animationNode.Play();
				chargeSound.Play();
				if (preShotEvent != null)
					preShotEvent.Invoke(true);
			}
			else if ( weaponCollected )
			{
				if (preShotEvent != null)
					preShotEvent.Invoke(false);
			}

		}
		else
		{
			// The second beat of the pair fires only if the first beat started a charge. The pitch
			// is reset to 1 here because Shoot lowers it to 0.89 on a hit, and no shot is taken
			// while the player is dead.
			aimBeatOn = false;
			if (weaponCollected && aimActive)
			{

				aimActive = false;
				shootAudioToPitch.pitch = 1f;
				shootSoundLayer.Stop();
				shootSoundLayer.Play();
				chargeSound.Stop();
				if (!(Globals.player.GetComponent<MyCharacterController>().IsDead()))
				{
					Shoot();
				}
			}
		}
	}

	private void Shoot()
	{
		int playerLayer = LayerMask.NameToLayer("Player");
		int layerMask = 1 << playerLayer;
		// The sphere radius equals the beam width, the reach is 20 units along the orb's up axis,
		// and the Player layer is excluded.
		var hits = Physics.SphereCastAll(transform.position, laserBeamStartWidth, transform.up,
				20f, ~layerMask);
		RaycastHit hitInfo = MathUtil.GetClosestHit(hits);
		shootPos = transform.position;
		if (hitInfo.collider == null)
		{
			// A miss draws a 25-unit beam, longer than the 20-unit cast.
			hitInfo.distance = 25f;
		}
		Vector3 scale = gfxLaser.transform.localScale;
		// For example, with width 0.5 and a hit at 10, the length is 10.3 and the centre sits 5 +
		// 0.275 along up; z keeps the graphic's depth.
		scale.y = hitInfo.distance - 0.2f + laserBeamStartWidth;
		gfxLaser.transform.localScale = scale;
		var pos = transform.position + transform.up * (hitInfo.distance) * 0.5f + transform.up * (0.025f + laserBeamStartWidth * 0.5f);
		pos.z = gfxLaser.transform.position.z;
		gfxLaser.transform.position = pos;
		gfxLaser.transform.rotation = this.transform.rotation;
		laserFraction = 1f;
		// Only a DirectionCubeInitial counts as a hit for events and pitch; other colliders count
		// as misses but still receive LaserHit below.
		if ( hitInfo.collider != null && hitInfo.collider.GetComponent<DirectionCubeInitial>() != null )
		{
			shootAudioToPitch.pitch = 0.89f;
			if ( hitEvent != null )
				hitEvent();
		}
		else
		{
			if ( missEvent != null )
				missEvent();
		}

		if ( hitInfo.collider != null )
		{
			// Every component on the struck object and its children is checked, so several
			// receivers can each get LaserHit.
			var components = hitInfo.collider.gameObject.GetComponentsInChildren<Component>();
			foreach ( var component in components )
			{
				IWeaponLaserReceiver receiver = component as IWeaponLaserReceiver;
				if ( receiver != null )
				{
					receiver.LaserHit( this );
				}
			}
		}
	}


	private void OnBeat( int index )
	{
		// The pickup sound waits for the next priority beat so it lands on the beat; the flag
		// stays set if there is no pickUpSound.
		if (playPickUpSound)
		{
			if (pickUpSound)
			{
				PlaySound(pickUpSound);
				playPickUpSound = false;
			}
		}

		if (useCounterStarted && useAnimationBeatCounter > 0)
		{
			useAnimationBeatCounter--;
		}
	}

	private void OnRespawned()
	{
		// A collected orb jumps to 1 unit above the player and its ramps reset, so it eases back
		// in from zero follow speed.
		if ( weaponCollected )
		{
			transform.position = Globals.player.transform.position + Vector3.up * 1f;
			laserFraction = 0f;
			facingFraction = 0f;
			followStartUp = 0f;
			aimActive = false;
			aimFraction = 0f;
		}
	}

	private void Update()
	{
		UpdateFixedUpdate();
		// For one second after collection, the model fades from white to black while the beam fade
		// is paused.
		if (collectBlink > 0f )
		{
			collectBlink = Mathf.Max( 0f, collectBlink - Time.deltaTime );
			foreach ( var curRenderer in animationNode.GetComponentsInChildren<Renderer>() )
			{
				curRenderer.material.color = Color.Lerp( Color.black, Color.white, collectBlink );
			}
		}
		else
		{
			foreach (var curRenderer in animationNode.GetComponentsInChildren<Renderer>())
			{
				curRenderer.material.color = Color.Lerp(Color.black, Color.white, aimFraction);
			}
			// This keeps falling below zero; alpha is clamped at 0, and the width curve is read at
			// elapsed time, e.g. 0.5 after half a second.
			laserFraction -= Time.deltaTime;

			Color startColor = startLaserColor;
			startColor.a = Mathf.Max(0, laserFraction);
			gfxLaser.GetComponent<Renderer>().material.color = startColor;
			var scale = gfxLaser.transform.localScale;
			scale.x = laserBeamStartWidth * laserWidthAnimation.Evaluate( 1f - laserFraction );
			gfxLaser.transform.localScale = scale;
		}
	}

	public void SkipNextShoot()
	{
	}

	public void StopLoopSound()
	{
		// Mutes through AudioSync when present, otherwise stops the source directly.
		AudioSync sync = collectedSoundLoop.GetComponent<AudioSync>();
		if (sync != null)
		{
			sync.Mute();
		}
		else
		{
			collectedSoundLoop.Stop();
		}
	}

	private void UpdateFollowState()
	{
		weaponCollectedTime += Time.deltaTime;
		MyCharacterController mainChar = Globals.player.GetComponent<MyCharacterController>();
		// This is the gap between the player's facing and facingFraction, so a reversal (gap 2)
		// turns at 4 per second at first and slows as the gap closes.
		float facingPace = Mathf.Abs( mainChar.GetFacing() - facingFraction );

		if ( weaponCollected )
		{
			followStartUp = Mathf.Min( 1f, followStartUp + Time.deltaTime );
		}

		Vector3 currentTarget;
		if ( weaponCollected )
		{
			// The hover spot is offset by floatOffset, bobs with 0.2 amplitude and is flattened to
			// z 0.
			currentTarget = new Vector3(
				mainChar.transform.position.x + facingFraction * floatOffset.x,
				mainChar.transform.position.y + floatOffset.y + Mathf.Sin( Time.time * 5f ) * 0.2f,
				0f
			);
			if ( mainChar.GetFacing() > 0f )
			{
				facingFraction = Mathf.Min( 1f, facingFraction + Time.deltaTime * 2f * facingPace );
			}
			else
			{
				facingFraction = Mathf.Max( -1f, facingFraction - Time.deltaTime * 2f * facingPace );
			}
		}
		else
		{
			currentTarget = startPos;
		}

		if ( aimActive )
		{
			aimFraction = Mathf.Min( 1f, aimFraction + 2f * Time.deltaTime );
		}
		else
		{
			aimFraction = Mathf.Max( 0f, aimFraction - 2f * Time.deltaTime );
		}
		Vector3 positionNow = transform.position;

		Vector3 playerTarget = mainChar.transform.position + Vector3.up * 1.33f;
		// A full charge moves the target to 1.33 above the player.
		currentTarget = Vector3.Lerp( currentTarget, playerTarget, aimFraction );
		
		// At full aim, the follow rate rises from 7.5 to 45 per second times followStartUp; in the
		// half second after a shot, the orb is pulled back to shootPos.
		if ( laserFraction < 0.5f )
		{
			if ( weaponCollected )
			{
				positionNow = Vector3.Lerp( positionNow, currentTarget, Time.deltaTime * 7.5f * followStartUp * Mathf.Lerp( 1f, 6f, aimFraction ) );
			}
			else
			{
				positionNow = Vector3.Lerp( positionNow, currentTarget, Time.deltaTime * 7.5f );
			}
		}
		else
		{
			positionNow = Vector3.Lerp( positionNow, shootPos, Time.deltaTime * 10.5f );
		}
		transform.position = positionNow;
	}

	private void UpdateEnterSceneState()
	{
		if ( !enterScene )
		{
			float distanceX = Mathf.Abs( Globals.player.transform.position.x - transform.position.x );
			// Entry starts once the player is within 12 units on x. Speed is 18 times the curve,
			// read at the progress from startPos.y to the target's height.
			if ( distanceX < 12f )
			{
				enterScene = true;
			}
		}
		else
		{
			float fraction = Mathf.InverseLerp( startPos.y, enterSceneTarget.position.y, transform.position.y );
			float speed = enterSceneSpeedCurve.Evaluate( fraction ) * 18f;
			transform.position = Vector3.MoveTowards( transform.position, enterSceneTarget.position, speed * Time.deltaTime );
		}
	}

	private void UpdateFixedUpdate()
	{
		if ( !weaponCollected )
		{
			UpdateEnterSceneState();
		}
		else
		{
			UpdateFollowState();
		}
	}

	private void Collect()
	{
		// Repeated contacts do nothing after the first collection.
		if (!weaponCollected)
		{
			weaponCollected = true;
			playPickUpSound = true;
			collectBlink = 1f;
		}
	}

	private void OnTriggerEnter(Collider coll)
	{
		// Only a rigidbody carrying a living MyCharacterController collects the orb.
		if (coll.attachedRigidbody != null && coll.attachedRigidbody.GetComponent<MyCharacterController>() &&
			!coll.attachedRigidbody.GetComponent<MyCharacterController>().IsDead())
		{
			Collect();
		}
	}
}
