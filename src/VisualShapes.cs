/*
 * Chooses which player shape animation is visible from the controller's state each frame.
 * UpdateStateStatus reads ground, wall, ceiling, velocity and stick input, then asks
 * SetVisualState for an idle, run, jump or circle state. SetVisualState maps that state to one of
 * the animations, disables the old one, plays the new one and recolours it. Kill, respawn and jump
 * events from the controller set timers that pause or shape these choices. The controller is
 * AIPlayer when assigned, otherwise the global player.
 */
using UnityEngine;

public class VisualShapes : VisualPlayer
{
	public PlayerShapeAnimation jumpFromCircle;
	public PlayerShapeAnimation jumpFromSquare;
	public PlayerShapeAnimation landRun;
	public PlayerShapeAnimation landStand;
	public PlayerShapeAnimation runLeft;
	public PlayerShapeAnimation runRight;
	public PlayerShapeAnimation stopLeft;
	public PlayerShapeAnimation stopRight;
	public PlayerShapeAnimation idle;
	public PlayerShapeAnimation idleCircle;

	public MyCharacterController AIPlayer;

	public enum PlayerShapes 
	{
		square,
		sphere,
		triangle
	}

	public UnityEngine.Color startColor = Color.black;
	private Color currentColor;

	private CameraScript camScript;
	
	PlayerShapes currentShape;
	VisualState currentState;
	PlayerShapeAnimation currentAnimation;
	MyCharacterController player;
	Renderer[] renderersInChildren;

	private bool flyRotationActive = false;
	private float flyScrollingSpeed = 0f;

	void Awake()
	{
		// Passing true includes inactive children, so SetColor also reaches animations that are
		// currently disabled.
		renderersInChildren = GetComponentsInChildren<Renderer>(true);

		jumpFromCircle.Init();
		jumpFromSquare.Init();
		landRun.Init();
		landStand.Init();
		runLeft.Init();
		runRight.Init();
		stopLeft.Init();
		stopRight.Init();
		idle.Init();
		idleCircle.Init();

		// Every animation is initialised, then hidden, so nothing shows until Start picks the
		// first one.
		jumpFromCircle.Disable();
		jumpFromSquare.Disable();
		landRun.Disable();
		landStand.Disable();
		runLeft.Disable();
		runRight.Disable();
		stopLeft.Disable();
		stopRight.Disable();
		idle.Disable();
		idleCircle.Disable();
	}

	void Start()
	{
		if (this.AIPlayer)
			player = this.AIPlayer;
		else
			player = Globals.player.GetComponent<MyCharacterController>();
		player.Killed += PlayerKilled;
		player.Respawned += PlayerRespawned;
		player.jump += PlayerJumped;

		// Starts on jumpFromSquare, shown but with its Animation stopped instead of playing.
		currentAnimation = jumpFromSquare;
		currentAnimation.PlayAnimation();
		Animation currentAnimationComponent = currentAnimation.gameObject.GetComponentInChildren<Animation>();
		currentAnimationComponent.Stop();

		SetColor(startColor, 1.0f);
		camScript = Globals.Camera.GetComponent<CameraScript>();
	}

	public PlayerShapeAnimation GetCurrentAnimation()
	{
		return currentAnimation;
	}

	public void SetFlyRotationActive(bool enable)
	{
		flyRotationActive = enable;
	}

	public bool GetFlyRotationActive()
	{
		return flyRotationActive;
	}

	public void SetScrollingSpeed(float speed)
	{
		flyScrollingSpeed = speed;
	}

	/// <summary>
	/// Returns 0 while the player is dead, whatever speed was set.
	/// </summary>
	public float GetFlyScrollingSpeed()
	{
		if (this.player.IsDead())
			return 0.0f;
		else
			return flyScrollingSpeed;
	}

	void PlayerKilled()
	{
		if(MirrorModeManager.mirrorModeActive)
			SetColor(Color.white, 1.0f);
		
		SetVisualState(VisualState.respawn);
		// respawnTimer only counts down while the player is alive, so after respawn the state
		// stays frozen for 0.1 s.
		respawnTimer = 0.1f;
		
		// SetVisualState above has already switched to idle, so this hides or plays the idle
		// animation depending on whether the camera is mirrored.
		if(!camScript.IsCameraMirrored())
			currentAnimation.Disable();
		else
			currentAnimation.PlayAnimation();
	}
	void PlayerRespawned()
	{
		currentAnimation.PlayAnimation();
	}

	public PlayerShapes GetCurrentShape()
	{
		return currentAnimation.shape;
	}

	void PlayerJumped()
	{
		// Adding a whole second pushes airTimer past the 0.15 s jump threshold at once. jumpTimer
		// stops it from being reset to 0 on the ground for the next 0.1 s.
		airTimer++;
		jumpTimer = 0.1f;
	}

	public override bool StateIsLocked()
	{
		return false;
	}

	/// <summary>
	/// The fraction argument is unused; every renderer, including inactive ones, takes the color
	/// directly.
	/// </summary>
	public override void SetColor(Color c, float fraction)
	{
		for (int j = 0; j < renderersInChildren.Length; j++)
		{
			renderersInChildren[j].material.color = c;
		}

		currentColor = c;
	}

	public override Color GetColor()
	{
		Color c = currentColor;
		c.a = 1;
		return c;
	}

	public override void SetAlpha(float alpha)
	{
	}

	float respawnTimer = 0;

	public void SetDontUpdateShapesTimer(float timer)
	{
		Debug.Log("HEST HEST");
		respawnTimer = timer;
	}

	/// <summary>
	/// Repeating the same state returns before forceJumpFromSquare is cleared at the end.
	/// </summary>
	public override void SetVisualState(VisualState state)
	{
		if (state == currentState)
			return;

		currentState = state;
		
		PlayerShapeAnimation shapeToPlay = null;

		switch (state) {
		case VisualState.idle:
			// Coming from a jump this plays the landing pose; otherwise it plays the stop
			// animation for the side the player faces.
			if (currentAnimation != idle)
			{
				if (currentAnimation == jumpFromCircle || currentAnimation == jumpFromSquare)
				{
					//land after jump
					shapeToPlay = landStand;
				}
				else
				{
					if(player.GetFacing() > 0)
						shapeToPlay = stopRight;
					else
						shapeToPlay = stopLeft;
				}
			}
			break;

		case VisualState.idleCirlce:
			if (currentAnimation != idleCircle)
				shapeToPlay = idleCircle;
			break;

		case VisualState.runLeft:
			if (currentAnimation == jumpFromCircle || currentAnimation == jumpFromSquare)
				shapeToPlay = landRun;
			else
				shapeToPlay = runLeft;
			break;

		case VisualState.runRight:
			if (currentAnimation == jumpFromCircle || currentAnimation == jumpFromSquare)
				shapeToPlay = landRun;
			else
				shapeToPlay = runRight;
			break;

		// The circle jump needs horizontal speed relative to the ground above 1. For example,
		// velocity.x 5 on still ground gives 5, which picks the circle; a jump pushed off a wall
		// is forced to the square.
		case VisualState.jump:
			if (this.flyRotationActive)
				shapeToPlay = jumpFromSquare;
			else if (Mathf.Abs(player.GetVelocity().x - player.GetGroundVelocity().x) > 1f && !forceJumpFromSquare)
				shapeToPlay = jumpFromCircle;
			else
				shapeToPlay = jumpFromSquare;
			break;

		case VisualState.respawn:
			shapeToPlay = idle;
			break;
		case VisualState.hacking:
			if(player.GetFacing() > 0)
				shapeToPlay = stopRight;
			else
				shapeToPlay = stopLeft;
			break;
		case VisualState.hackComplete:
			shapeToPlay = jumpFromSquare;
			break;
		default:
			break;
		}

		// The switch is skipped when nothing maps or the animation is already showing. The new
		// animation's renderers take currentColor, so a color set earlier carries over.
		if (shapeToPlay != null && currentAnimation != shapeToPlay)
		{
			currentAnimation.Disable();
			currentAnimation = shapeToPlay;
			currentAnimation.PlayAnimation();
			
			currentShape = currentAnimation.shape;
			
			foreach (Renderer r in currentAnimation.GetRenderers())
			{
				r.material.color = currentColor;
			}
		}
		
		forceJumpFromSquare = false;
	}

	bool forceJumpFromSquare = false;

	void UpdateStateStatus()
	{
		if (!player.IsDead())
		{
			respawnTimer -= Time.deltaTime;
		}
		
		// While the respawn or external timer is positive, the visual state is not updated.
		if (respawnTimer > 0)
		{
			return;
		}
		
		jumpTimer -= Time.deltaTime;
		
		if (jumpTimer <= 0 && player.IsOnGround())
			airTimer = 0f;

		if (player.IsOnGround())
		{
			// introGroundTimer grows only on the ground and is never reset. Up to 0.01 s of ground
			// time forces idle, so the first grounded frames show the idle state.
			introGroundTimer += Time.deltaTime;
		}

		// In a float zone the ceiling counts as ground.
		if (player.IsOnGround() || (player.FloatZoneIsActive() && player.IsTouchingCeiling()))
		{
			anImpactAnimHasBeenPlayed = false;
			forceJumpFromSquare = false;

			Vector2 relativeVelocity = player.GetVelocity() - new Vector2(player.GetGroundVelocity().x, player.GetGroundVelocity().y);
			
			bool standingIdle = false;
			// When already grounded last frame, pushing into a wall or being force-moved with
			// almost no relative speed counts as idle. On the landing frame, any relative speed
			// under 4 counts as idle.
			if (oldOnGround)
			{
				if (PlayerInput.GetHorizontalStick() < -0.33f && player.IsTouchingWallLeft())
					standingIdle = true;
				if (PlayerInput.GetHorizontalStick() > 0.33f && player.IsTouchingWallRight())
					standingIdle = true;
				if (player.IsForceMoveActive() && Mathf.Abs(relativeVelocity.x) < 0.1f)
					standingIdle = true;
			}
			else
			{
				if (Mathf.Abs(relativeVelocity.x) < 4f)
					standingIdle = true;
			}
			
			float stick = PlayerInput.GetHorizontalStick();
			// Stick values between -0.33 and 0.33 count as no input.
			if (Mathf.Abs(stick) < 0.33f)
				standingIdle = true;

			if (introGroundTimer <= 0.01f)
			{
				standingIdle = true;
			}
			
			if (standingIdle)
				SetVisualState(VisualState.idle);
			else
			{
				if (player.GetFacing() > 0)
					SetVisualState(VisualState.runRight);
				else
					SetVisualState(VisualState.runLeft);
			}

		}
		else if (!player.IsDead())
		{
			//jumping or moving in air
			if (player.IsTouchingWallLeft() || player.IsTouchingWallRight() || player.IsTouchingCeiling())
			{
				// Sliding along the ceiling faster than 1 shows the circle idle; other wall or
				// ceiling contacts show plain idle.
				if(player.IsTouchingCeiling() && Mathf.Abs(player.GetVelocity().x) > 1f )
					SetVisualState(VisualState.idleCirlce);
				else
					SetVisualState(VisualState.idle);

				// Once an impact pose has played, the jump state cannot return until the player is
				// grounded again.
				anImpactAnimHasBeenPlayed = true;

				// Forced to the square unless the player is moving away from the wall faster than
				// 0.5.
				if ((player.IsTouchingWallLeft() && !(player.GetVelocity().x > 0.5f)) || (player.IsTouchingWallRight() && !(player.GetVelocity().x < -0.5f)))
				{
					forceJumpFromSquare = true;
				}

				airTimer = 0.075f;
			}
			else if (!player.IsDead() && !anImpactAnimHasBeenPlayed)
			{
				airTimer += Time.deltaTime;
				// Waiting 0.15 s in the air keeps brief drops from switching to the jump shape.
				if (airTimer > 0.15f)
					SetVisualState(VisualState.jump);
			}
		}

		// Uses the same grounded test as above; the next frame's idle check reads it to tell
		// landing from standing.
		oldOnGround = player.IsOnGround() || (player.FloatZoneIsActive() && player.IsTouchingCeiling());
	}

	bool oldOnGround = false;
	float airTimer = 0;
	float jumpTimer = 0;
	bool anImpactAnimHasBeenPlayed = false;

	float introGroundTimer = 0;

	/// <summary>
	/// When set by DeactiveStateChanges, Update skips UpdateStateStatus, so the current animation
	/// stays until ActiveStateChanges clears it.
	/// </summary>
	bool stateChangeDeactivated = false;

	public void DeactiveStateChanges()
	{
		stateChangeDeactivated = true;
	}
	
	public void ActiveStateChanges()
	{
		stateChangeDeactivated = false;
	}

	public bool inUse = true;

	void Update()
	{
		if (!inUse) return;

		if (!stateChangeDeactivated)
			UpdateStateStatus();
	}
}
