/*
 * Moves a ball in a straight line each fixed step, reflects it off whatever a raycast along the
 * step finds, and notifies IBulletReceiver and IBulletReceiverTrigger components on the objects
 * hit. SpawnBullet sets type, speed and colour. FixedUpdate then does nothing while the ball is
 * disabled or held, draws the return line while returning, and otherwise moves the ball unless a
 * pause is counting down. On re-entering the player's bounds after leaving them, a World ball
 * kills the player and other types are collected through the owner. Collision sounds wait for the
 * next high-res beat.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Bullet : MonoBehaviour
{
	protected Vector3 velocity;

	public Vector3 GetVelocity()
	{
		return velocity;
	}
}

public class PlayerReflectionBullet : Bullet
{
	public enum BallType
	{
		None,
		Green,
		Blue,
		World
	}

	bool animateWhenCollected = true;
	public bool startInWorld = false;
	public Vector3 startInWorldDir = Vector3.right;
	public bool startDisabled = false;
	public float bpmSpeed = 140;
	public bool resetPosOnPlayerDeath = false;

	bool disabled = false;


	/// <summary>
	/// Movement is scaled by 1 + initialSpeedBoost * 0.25, and UpdateMovement lowers the boost by 2
	/// per second, so the ball starts 25% faster and reaches normal speed after 0.5 s.
	/// </summary>
	float initialSpeedBoost = 1; //percentage 0-1

	BallType ballType = BallType.None;

	AudioSource ambientSound;

	/// <summary>
	/// Simulated position used by movement and hit tests; transform.position is copied from it.
	/// </summary>
	Vector3 pos;
	bool bulletHasHit = false;

	float aliveTime = 0;

	Vector3 oldPos;

	/// <summary>
	/// Stays false until the ball is first outside the player's bounds, so a ball spawned inside
	/// the player is neither collected nor lethal at once.
	/// </summary>
	bool hasLeftPlayer = false;

	const float collectDist = 1.35f;
	const float killDist = 1.0f;
	float worldBallSpeed;

	float returnTime = 0.25f;

	float lastHitOvershoot = 0;

	protected IBulletHolder currentHolder;
	protected IBulletOwner owner;

	Vector3 startPos;
	Vector3 startVelocity;

	/// <summary>
	/// Remaining grid correction from SyncToGrid and its direction; UpdateMovement uses up part of
	/// it each step.
	/// </summary>
	float syncAmount = 0;
	float syncSign = 0;

	float pauseTimer = 0;

	float coolDown = 0.05f;

	bool isReturning = false;
	float returnTimer = 0;

	public delegate void BulletEvent(PlayerReflectionBullet ball);

	public event BulletEvent BallReturned;

	public void HoldBullet(IBulletHolder holder)
	{
		currentHolder = holder;
	}

	public BallType GetBallType()
	{
		return ballType;
	}

	/// <summary>
	/// Restores the spawn position and velocity; a startDisabled ball is also hidden and released
	/// from its holder until OnStart.
	/// </summary>
	public void Reset()
	{
		transform.position = startPos;
		pos = startPos;
		velocity = startVelocity;
		if (startDisabled)
		{
			disabled = true;
			transform.GetChild(0).gameObject.active = false;
			currentHolder = null;
		}
	}

	void PlayerRespawned()
	{
		Reset();
	}

	void Awake()
	{
		worldBallSpeed = 7;
	}

	// Use this for initialization
	void Start()
	{
		if (startInWorld)
		{
			SpawnBullet(transform.position, startInWorldDir, BallType.World, null);
		}

		if (resetPosOnPlayerDeath)
		{
			MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
			player.Respawned += PlayerRespawned;
		}

		Globals.beatMaster.onHighResBeat += OnBeat;
		if (startDisabled)
		{
			disabled = true;
			transform.GetChild(0).gameObject.active = false;
		}
		// The second AudioSource is the ambient one; the first serves as the default collision
		// sound.
		ambientSound = GetComponents<AudioSource>()[1];
	}

	public void OnStart()
	{
		disabled = false;
		transform.GetChild(0).gameObject.active = true;
	}

	public Vector3 GetLastFramePos()
	{
		return oldPos;
	}

	public void SyncToGrid()
	{
		// Finds the shortest signed x offset between the ball and a 1.5-unit grid that moves with
		// music time at worldBallSpeed. UpdateMovement applies it gradually. Example: ballOffset 0.2 and
		// gridOffset 1.4 give dist 1.2, which is over 0.75, so dist becomes -0.3. C# % keeps the sign of
		// the left operand, so negative values give negative remainders.
		float gridCycle = 1.5f;
		float ballOffset = pos.x % gridCycle;
		float gridOffset = (Globals.musicTimeSinceLevelLoad + Time.fixedDeltaTime * worldBallSpeed);

		if (velocity.x > 0){
			gridOffset = (Globals.musicTimeSinceLevelLoad + Time.fixedDeltaTime*worldBallSpeed) * worldBallSpeed % gridCycle;
		}
		else{
			gridOffset = (Globals.musicTimeSinceLevelLoad + Time.fixedDeltaTime * worldBallSpeed) * -worldBallSpeed % gridCycle;
		}

		float dist = gridOffset - ballOffset;

		if (Mathf.Abs(dist) > 0.5f * gridCycle)
		{
			dist = -Mathf.Sign(dist) * (gridCycle - Mathf.Abs(dist));
		}

		syncSign = Mathf.Sign(dist);
		syncAmount = Mathf.Abs(dist);
	}

	private void Update()
	{
		Debug.DrawLine(pos, pos + Vector3.up, Color.red);
	}

	public void SpawnBullet(Vector3 pos, Vector3 dir, BallType type, IBulletOwner owner)
	{
		this.pos = pos;
		oldPos = pos;

		// worldBallSpeed is 7 from Awake, so a unit dir gives 7 units per second.
		velocity = dir * worldBallSpeed;

		ballType = type;

		this.owner = owner;

		startPos = pos;
		startVelocity = velocity;

		if (type == BallType.Green)
		{
			transform.GetChild(0).GetComponent<Renderer>().material.color = Color.green;
		}
		else if (type == BallType.Blue)
		{
			transform.GetChild(0).GetComponent<Renderer>().material.color = Color.blue;
		}
		else if (type == BallType.World)
		{
			transform.GetChild(0).GetComponent<Renderer>().material.color = Color.red;
		}

		transform.position = pos;

		GetComponentInChildren<Light>().color = transform.GetChild(0).GetComponent<Renderer>().material.color;
	}

	/// <summary>
	/// Keeps the current speed but travels opposite to direction, from spawnPos, once FixedUpdate
	/// has counted pauseTime down.
	/// </summary>
	public void PauseAndChangeDirection(float pauseTime, Vector3 spawnPos, Vector3 direction)
	{
		pauseTimer = pauseTime;
		pos = spawnPos;
		float speed = velocity.magnitude;
		velocity = -direction * speed;
	}

	public void RemoveBullet(bool animate)
	{
		animateWhenCollected = animate;

		isReturning = true;

		if (resetPosOnPlayerDeath)
		{
			Globals.player.GetComponent<MyCharacterController>().Respawned -= PlayerRespawned;
		}

		if (currentHolder != null)
		{
			currentHolder.ReleaseBullet();
			currentHolder = null;
		}

		// Animated removal hides the mesh and leaves UpdateReturnGfx to draw the line and destroy
		// the object; otherwise the ball is unsubscribed from the beat and destroyed now.
		if (animateWhenCollected)
		{
			LineRenderer lineRenderer = gameObject.GetComponent<LineRenderer>();
			lineRenderer.enabled = true;
			lineRenderer.SetColors(transform.GetChild(0).GetComponent<Renderer>().material.color, transform.GetChild(0).GetComponent<Renderer>().material.color);
			lineRenderer.material.color = transform.GetChild(0).GetComponent<Renderer>().material.color;
			returnTimer = returnTime;
			transform.GetChild(0).gameObject.GetComponent<Renderer>().enabled = false;
		}
		else
		{
			Globals.beatMaster.onHighResBeat -= OnBeat;
			Destroy(this.gameObject);
		}

		// Raised on both paths; Unity defers Destroy to the end of the frame, so handlers still
		// receive a live object.
		if (BallReturned != null)
		{
			BallReturned(this);
		}
	}

	public void CollectBall()
	{
		if (!isReturning && owner != null)
		{
			owner.CollectBullet(this);
		}
	}

	void UpdatePlayerHit()
	{
		if (Globals.player == null)
		{
			return;
		}

		// Bounds of the player's first child collider, resized around their centre: 1.0 for World
		// balls and 1.35 for others, so collecting reaches farther than killing.
		Bounds playerBounds = Globals.player.transform.GetChild(0).GetComponent<Collider>().bounds;
		if (ballType == BallType.World)
		{
			playerBounds.size = playerBounds.size * killDist;
		}
		else
		{
			playerBounds.size = playerBounds.size * collectDist;
		}


		bool contains = playerBounds.Contains(pos);

		if (!hasLeftPlayer && !contains)
		{
			hasLeftPlayer = true;
		}
		else if (contains && hasLeftPlayer)
		{
			if (ballType == BallType.World)
			{
				Globals.player.GetComponent<MyCharacterController>().Kill();
			}
			else
			{
				CollectBall();
			}
		}
	}

	void UpdateReturnGfx()
	{
		LineRenderer lineRenderer = GetComponent<LineRenderer>();
		if (lineRenderer.enabled)
		{
			returnTimer -= Time.deltaTime;

			// returnFrac runs from 1 to 0 over returnTime. In the first half the line stretches from the
			// ball to the owner; in the second half it shrinks into the owner. The offset is
			// capped at 15 units.
			float returnFrac = Mathf.InverseLerp(0, returnTime, returnTimer);

			if (returnFrac <= 0)
			{
				lineRenderer.enabled = false;
				Globals.beatMaster.onHighResBeat -= OnBeat;
				Destroy(this.gameObject);
				return;
			}

			float startFrac = Mathf.Clamp(returnFrac * 2, 0, 1);
			float endFrac = Mathf.Clamp(returnFrac * 2 - 1, 0, 1);

			// Example with returnTime 0.25 and returnTimer 0.2: returnFrac 0.8 gives startFrac 1
			// and endFrac 0.6, so the line spans from the full offset to 60% of it.
			Vector3 offset = pos - owner.GetGameObject().transform.position;
			if (offset.magnitude > 15)
			{
				offset = offset.normalized*15;
			}
			lineRenderer.SetPosition(0, owner.GetGameObject().transform.position + offset*startFrac + Vector3.back*0.6f);
			lineRenderer.SetPosition(1, owner.GetGameObject().transform.position + offset*endFrac + Vector3.back*0.6f);
		}
	}

	bool playCollisionSound = false;
	GameObject playSoundCollisionObject = null;

    void PlayCollisionSound(GameObject objectHit)
    {
        // Distance from the main camera gates both sounds: the material's own source plays within
        // its maxDistance plus 20, and the ball's first AudioSource plays within 30 when there is
        // no MaterialSoundReflectionBall or it asks for the default sound.
        float dist = (Camera.main.transform.position - transform.position).magnitude;

        MaterialSoundReflectionBall materialSound = objectHit.GetComponentInChildren<MaterialSoundReflectionBall>();
        bool playDefault = false;
        if (materialSound == null)
        {
            playDefault = true;
        }
        else
        {
            if (materialSound.playDefaultSound)
            {
                playDefault = true;
            }

            AudioSource matSound = materialSound.gameObject.GetComponent<AudioSource>();
            if (matSound)
            {
                if (dist < matSound.maxDistance + 20)
                {
                    matSound.Play();
                }
            }
        }

        if (playDefault && dist < 30)
        {
            GetComponent<AudioSource>().Play();
        }
    }

	void OnBeat()
	{
		// Only the latest hit since the previous beat is sounded.
		if (playCollisionSound)
		{
			PlayCollisionSound(playSoundCollisionObject);
			playCollisionSound = false;
		}
	}

	void UpdateMovement()
	{
		coolDown -= Time.fixedDeltaTime;

		


		oldPos = pos;
		// At a 0.02 s step and speed 7 this is 0.14 units, times 1.25 on the first step.
		Vector3 movement = velocity * Time.fixedDeltaTime * (1 + initialSpeedBoost * 0.25f);
		initialSpeedBoost = Mathf.Max(0, initialSpeedBoost - 2 * Time.fixedDeltaTime);
		if (syncAmount > 0)
		{
			// Grid correction moves at most 75% of normal speed per step (0.105 units at 0.02 s)
			// until syncAmount is used up.
			float syncMove = Time.fixedDeltaTime * worldBallSpeed * 0.75f;
			if (syncMove > syncAmount)
			{
				syncMove = syncAmount;
			}
			movement += Vector3.right * syncMove * syncSign;
			syncAmount -= syncMove;
		}

		pos += movement;
		transform.position = pos;

		Vector3 movementDir = pos - oldPos;

		// The ray starts one step behind oldPos and is just under two steps long, so it covers the
		// previous step and this one, ending just short of the new pos.
		Ray ray = new Ray(oldPos - movementDir, movementDir.normalized);

		int playerLayer = LayerMask.NameToLayer("Player");
		int layerMask = 1 << playerLayer;

		UpdatePlayerHit();

		// The Player layer is excluded; the player is handled by the bounds test in
		// UpdatePlayerHit.
		RaycastHit[] hits = Physics.RaycastAll(ray, movementDir.magnitude*(1.99999f), ~layerMask);
		RaycastHit closestHit = MathUtil.GetClosestHit<IBulletReceiver>(hits);

		List<GameObject> hitObjects = new List<GameObject>();
		// Hits are reduced to their GameObjects, so an object with several colliders is notified
		// once; every receiver gets the same closestHit.
		foreach (RaycastHit hit in hits)
		{
			if (!hitObjects.Contains(hit.collider.gameObject))
			{
				hitObjects.Add(hit.collider.gameObject);
			}
		}

		bool removeBullet = false;

		foreach (GameObject hitObject in hitObjects)
		{
			foreach (Component c in hitObject.GetComponents<Component>())
			{
                IBulletReceiver receiver = c as IBulletReceiver;
                if (receiver != null)
                {
                    receiver.BulletHit(closestHit, this);
                }

                IBulletReceiverTrigger triggerReceiver = c as IBulletReceiverTrigger;
                if (triggerReceiver != null)
                {
                    triggerReceiver.BulletHit(closestHit, this);
                }
			}

			if (hitObject.GetComponent<BulletRemover>())
			{
				removeBullet = true;
			}
		}

		if (removeBullet)
		{
			CollectBall();
		}


		//ignore hits with player for now
		if (closestHit.collider)
		{
			bulletHasHit = true;
			GameObject collisionGameObj = closestHit.collider.gameObject;

			//update dir of ball
			velocity = -velocity;
			syncSign = -syncSign;
			// overshoot is how far past oldPos the hit lies, and dist - overshoot is how far the
			// new pos lies beyond the hit; the ball moves back twice that, ending the same
			// distance in front of the hit. Step 0.175 and a hit at 0.3 give overshoot 0.125,
			// penetration 0.05 and a 0.1 move back.
			float overshoot = Mathf.Max(0, closestHit.distance - movementDir.magnitude);

			float dist = movementDir.magnitude;
			lastHitOvershoot = dist - overshoot;

			pos += (velocity.normalized) * ((dist - overshoot) * 2);
			//move ball to the hit location
			if (currentHolder == null)
			{
				transform.position = pos;
			}

			// The sound waits for OnBeat.
			playCollisionSound = true;
			playSoundCollisionObject = collisionGameObj;
		}
	}

	void UpdateAmbientSoundCulling()
	{
	}

	void FixedUpdate()
	{
		if (disabled)
		{
			return;
		}

		if (currentHolder != null)
		{
			return;
		}

		if (isReturning)
		{
			UpdateReturnGfx();
			return;
		}

		aliveTime += Time.deltaTime;

		UpdateAmbientSoundCulling();

		if (pauseTimer <= 0)
		{
			UpdateMovement();
		}
		else
		{
			pauseTimer -= Time.deltaTime;
		}
	}
}
