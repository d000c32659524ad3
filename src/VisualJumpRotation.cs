/*
 * Rotates the player visual in the air with a three-state machine run from Update. Idle waits on
 * the ground, jump spins the visual with horizontal velocity, and fly rotation tilts it toward
 * stick input while VisualShapes reports fly rotation active. Respawn and the controller's visual
 * reset event both return it to idle with no rotation. Wall or ceiling contact and a charging
 * ColorSphere cancel the tilt.
 */
using UnityEngine;

public class VisualJumpRotation : MonoBehaviour
{
	MyCharacterController player;
	VisualShapes playerVisualShapes;

	enum stateEnum
	{
		idleState,
		flyRotationState,
		jumpState
	};

	stateEnum myState;

	float currentFlyRot;

	// Use this for initialization
	void Start ()
	{
		player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawned;
		player.ResetVisualRotEvent += OnResetVisualRot;
		playerVisualShapes = player.visualPlayer.GetComponent<VisualShapes>();

		SetIdleState();
	}

	void OnResetVisualRot()
	{
		SetIdleState();	
	}

	void OnRespawned()
	{
		SetIdleState();
	}

	void SetIdleState()
	{
		// Clears any rotation so the visual stands upright on landing or respawn.
		transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, 0));
		myState = stateEnum.idleState;
	}

	void IdleState()
	{
		if(player.IsOnGround()==false)
		{
			SetJumpState();
		}
	}

	void SetFlyRotationState()
	{
		myState = stateEnum.flyRotationState;
		currentFlyRot = 0;
	}

	float GetInputX()
	{		
		return PlayerInput.GetHorizontalStick();
	}

	void FlyRotationState()
	{
		// check if we should switch back to jump state
		if(playerVisualShapes.GetFlyRotationActive()==false)
		{
			// The state changes but the tilt below is still applied this frame, and rotation is
			// not reset here.
			myState = stateEnum.jumpState;
		}

		float inputX = 0;
		inputX = GetInputX();

		if(player.IsLogicPause()||player.IsDead())
		{
			inputX = 0;
		}

		// InverseLerp clamps and maps to 0..1, then *2-1 returns to -1..1; input 0.5 gives 0.75
		// then 0.5, and input 2 gives 1.
		float rotTarget = Mathf.InverseLerp(-1, 1, inputX);
		rotTarget = rotTarget*2-1;

		// prevent character rotating too much when touching walls
		if(player.IsTouchingWallLeft()||player.IsTouchingWallRight())
		{
			rotTarget = 0;
		}


		

		// At 60 fps the lerp factor is 15/60 + 0.15 = 0.4, so the tilt closes 40% of the gap each
		// frame; a factor of 1 or more snaps straight to the target.
		currentFlyRot = Mathf.Lerp(currentFlyRot, rotTarget, Time.deltaTime * 15 + 0.15f);
		// Full input gives a 28.45 degree tilt, with sign opposite to the input.
		transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, -currentFlyRot*28.45f));

	}

	void SetJumpState()
	{
		transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, 0));
		myState = stateEnum.jumpState;
	}

	void JumpState()
	{
		// Landing or fly activation changes myState, yet the rest of this method still runs this
		// frame; the myState check below decides whether the spin is applied.
		if(player.IsOnGround())
		{
			SetIdleState();
		}

		// we want to support the other form (fly)
		if( playerVisualShapes.GetFlyRotationActive() )
		{
			SetFlyRotationState();
		}

		if(player.IsTouchingCeiling()==true)
		{
			transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, 0));
		}
		if(player.IsTouchingWallLeft()==true)
		{
			transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, 0));
		}
		else if(player.IsTouchingWallRight()==true)
		{
			transform.localRotation  =  Quaternion.Euler(new Vector3(0, 0, 0));
		}

		if( myState == stateEnum.jumpState && ColorSphere.public_isInChargeState == false )
		{
	        // The angle scales with horizontal velocity times 1 + 0.06·max(2, |vy|); |vy| up to 2
	        // gives a factor of 1.12 and |vy| 10 gives 1.6.
	        transform.RotateAround(new Vector3(0, 0, -1), 16 * Time.deltaTime * player.GetVelocity().x * Mathf.Deg2Rad * (1.0f +  Mathf.Max(2,Mathf.Abs(player.GetVelocity().y)) * 0.06f ) );
		}
		else 
		{
			// While charging, or once the jump has ended this frame, the tilt is reset to identity.
			transform.localRotation = Quaternion.identity;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		switch(myState)
		{
			case stateEnum.idleState:
				IdleState();
				break;
			
			case stateEnum.flyRotationState:
				FlyRotationState();
				break;
			
			case stateEnum.jumpState:
				JumpState();
				break;
		}
	}
}
