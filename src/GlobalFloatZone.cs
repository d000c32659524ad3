/*
 * A level-wide float state switched by beats rather than by a trigger. TurnOn enters the player's
 * float zone and TurnOff leaves it, and each one retargets the key's vertical float offset, which
 * Update eases toward. A terminate beat or use of the key stops it for good. A soon-off beat makes
 * the next respawn turn it off.
 */
using UnityEngine;

public class GlobalFloatZone : MonoBehaviour, IFloatPlayer
{
	public float floatSpeed = 6.0f;

	public BeatListener onBeat;
	public BeatListener offBeat;

	public BeatListener soonOffBeat;
	public BeatListener terminateBeat;

	public GateKey key;

	private bool isOn = false;

	private float startOffsetY = 0f;
	private float floatTargetY = 0f;

	private MyCharacterController player;
	private bool isSoonOff = false;
	private bool terminated = false;
	private float timeSinceFloatTargetChange = 0f;

	private float timer = 0f;
	private float backupTimer = 0f;
	
	void Start () 
	{
		onBeat.onBeat += TurnOn;
		offBeat.onBeat += TurnOff;

		soonOffBeat.onBeat += OnSoonOffBeat;

		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawn;
		terminateBeat.onBeat += Terminate;
		key.keyUsedEvent += Terminate;

		startOffsetY = key.floatOffset.y;
		floatTargetY = startOffsetY;
		player = Globals.player.GetComponent<MyCharacterController>();
	}

	void OnSoonOffBeat()
	{
		if (terminated)
		{
			return;
		}
		isSoonOff = true;
	}

	void OnRespawn()
	{
		if (isSoonOff)
		{
			TurnOff();
		}
	}

	void Terminate()
	{
		terminated = true;

		// Terminate leaves the float offset target as it is, and after it TurnOn and TurnOff
		// return at once.
		if (isOn)
		{	
			isOn = false;
			player.ExitFloatZone(this);
		}
	}

	void TurnOn()
	{
		if (terminated)
		{
			return;
		}

		// Turning on flips and shrinks the offset; with a start offset of 2 the target is -1.2.
		floatTargetY = -startOffsetY * 0.6f;
		timeSinceFloatTargetChange = 0f;
		backupTimer = 0f;
		isOn = true;
		player.EnterFloatZone(this);
	}

	void TurnOff()
	{
		if (terminated)
		{
			return;
		}

		isSoonOff = false;
		floatTargetY = startOffsetY;
		timeSinceFloatTargetChange = 0f;
		backupTimer = 0f;

		if (isOn)
		{	
			isOn = false;
			player.ExitFloatZone(this);
		}
	}
	void Update () 
	{
		timeSinceFloatTargetChange += Time.deltaTime;
		// Lerps from the negated target to the target over about 1.43 s (1 / 0.7); turning on with
		// a start offset of 2 runs from 1.2 to -1.2.
		key.floatOffset.y = Mathf.Lerp(-floatTargetY, floatTargetY, timeSinceFloatTargetChange * 0.7f);
	}

	void FixedUpdate()
	{
		backupTimer += Time.deltaTime;
		//This is a backup, so that the float zone off logic is not ruined if our updates fail to come in
		if (isOn && backupTimer > 2.365f)
		{
			// The time counts from the last TurnOn or TurnOff, since both reset backupTimer, so
			// the zone stays on for at most about 2.365 s.
			TurnOff();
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
