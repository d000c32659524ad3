/*
 * A float state switched from outside through the public TurnOn and TurnOff, which also swap which
 * music layers are muted. Turning on unmutes airborne and gravity-up and mutes beat-down and
 * gravity-down; turning off does the reverse and mutes beat-up. On respawn the state is matched to
 * the savepoint's upsideDown flag. Update eases the key's float offset as GlobalFloatZone does,
 * and mutes the airborne layer once the player touches the ceiling.
 */
using UnityEngine;

public class GlobalFloatZoneFromPad : MonoBehaviour, IFloatPlayer
{
	public float floatSpeed = 6.0f;

	public CameraZone camZone;
	public AudioSource beatUp;
	public AudioSource beatDown;
	public AudioSource clap;
	public AudioSync airborne;
	public AudioSync modnetDown;
	public AudioSync gravityUp;
	public AudioSync gravityDown;

	public bool muteGateOpenedOnFirstBounce;
	public JumpBlock specificJumpBlockToMuteGateOpened;
	public AudioSource gateOpened;


	public BeatListener toggleGravitySoundsBeat;

	public GateKey key;

	public BeatListener unmute_up_beatListener;
	public JumpBlock finalJump;
	
	private float startOffsetY = 0f;
	private float floatTargetY = 0f;

	private bool isOn = false;
	private MyCharacterController player;
	private bool finalJumpActive = false;
	private bool terminated = false;
	private float timeSinceFloatTargetChange = 0f;

	private float timer = 0f;
	private float targetPitch = 0f;
	private float fadeFrac = 0f;

	void Start () 
	{
		player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawn;


		finalJump.jump += OnFinalJump;

		if (unmute_up_beatListener)
		{
			unmute_up_beatListener.onBeat += OnUnmuteBeat;
		}

		if (toggleGravitySoundsBeat)
		{
			toggleGravitySoundsBeat.onBeat += OnToggleGravityBeat;
		}

		if (specificJumpBlockToMuteGateOpened)
		{
			// This jump block mutes the gate-opened sound on each of its jumps.
			specificJumpBlockToMuteGateOpened.jump += () => {gateOpened.mute = true;};
		}

		// The key is optional here; without it the offsets stay 0 and Update skips the key.
		if (key != null)
		{
			startOffsetY = key.floatOffset.y;
			floatTargetY = startOffsetY;
		}
	}

	void OnRespawn()
	{
		// The state changes only when it differs from the savepoint, so respawning into the same
		// state leaves the sound layers alone.
		if (Globals.levelsManager.GetSavepoint().upsideDown)
		{
			if (!isOn)
			{
				TurnOn(false);
			}
		}
		else
		{
			if (isOn)
			{
				TurnOff(false);
			}
		}
	}

	void OnFinalJump()
	{
	}

	void OnUnmuteBeat()
	{
		//unmute the beat up
		if (isOn && beatUp.mute && player.IsTouchingCeiling())
		{
			beatUp.mute = false;
		}
	}

	void OnToggleGravityBeat()
	{
	}

	void Terminate()
	{
		terminated = true;

		if (isOn)
		{	
			isOn = false;
			player.ExitFloatZone(this);
		}
	}

	public bool IsON()
	{
		return isOn;
	}

	public void TurnOn(bool playSoundEffect = true)
	{
		
		if (terminated)
		{
			return;
		}

		if (muteGateOpenedOnFirstBounce)
		{
			gateOpened.mute = true;
		}

		// modnetDown is unmuted only if its source is muted.
		if (modnetDown.GetAudioSource().mute)
		{
			modnetDown.UnMute();
		}
		
		floatTargetY = -startOffsetY * 0.6f;
		timeSinceFloatTargetChange = 0f;
		isOn = true;
		player.EnterFloatZone(this);
		
		beatDown.mute = true;
		airborne.UnMute();


		gravityUp.UnMute();

		gravityDown.Mute();
	}

	public void TurnOff(bool playSoundEffect = true)
	{
		if (terminated)
		{
			return;
		}

		//mute the beat up
		beatUp.mute = true;
		beatDown.mute = false;
		gravityUp.Mute();
		gravityDown.UnMute();

		airborne.Mute();


		floatTargetY = startOffsetY;
		timeSinceFloatTargetChange = 0f;

		isOn = false;

		// ExitFloatZone is called here even when the state was already off.
		player.ExitFloatZone(this);

	}
	void Update () 
	{
		timeSinceFloatTargetChange += Time.deltaTime;

		// This is checked every frame, and IsFadingOrFadedOut stops Mute from being called again
		// while a fade is running or finished.
		if (!airborne.IsFadingOrFadedOut() && player.IsTouchingCeiling())
		{
			airborne.Mute();
		}

		if (key)
		{
			key.floatOffset.y = Mathf.Lerp(-floatTargetY, floatTargetY, timeSinceFloatTargetChange * 0.7f);
		}
	}

	public float GetFloatSpeed()
	{
		return floatSpeed;
	}

	public bool IsActive()
	{
		return isOn;
	}
}
