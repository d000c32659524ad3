/*
 * Plays the player's sound effects from controller events and from contact changes between physics
 * steps. Start subscribes to the controller's jump and Killed events; a kill plays the death clip
 * and starts a countdown that FixedUpdate runs down before PlayerRespawned plays the respawn clip.
 * Each FixedUpdate compares ground, wall and ceiling contacts with the values saved at the end of
 * the previous step, so a landing sound fires once, on the step the contact begins. The same step
 * fades the running loop in along a curve while the player runs, and out when they stop or stay
 * airborne.
 */
using UnityEngine;

public class PlayerAudio : MonoBehaviour
{
    public AudioSource jumpSound;
    public AudioSource run;
    public AudioSource runStop;
    public AudioSource land_wall;
    public AudioSource land_floor;
    public AudioSource death;
    public AudioSource respawn;

    public AnimationCurve runFadeOutCurve;

	public AudioClip deathClip;
	public AudioClip respawnClip;
	public AudioClip mirrorDeathClip;
    public float deathPitch = 0.5f;
    public float respawnPitch = 1.0f;
	public float deathVolume = 0.1f;
	public float respawnVolume = 0.05f;

    /// <summary>
    /// Volume the run source had at Start; the fade curve scales this value rather than the current
    /// volume, so fades never compound.
    /// </summary>
    private float runStartVolume;

    private MyCharacterController player;

    private bool playRespawnSound = false;
    private float playRespawnTimer = 0;

    /// <summary>
    /// inAirTimer counts airborne time and resets on the ground; jumpCoolDown and respawnedCooldown
    /// count down from the values set in PlayerJumped and PlayerRespawned and block the
    /// floor-landing sound while above zero.
    /// </summary>
    float inAirTimer = 0;
    float jumpCoolDown = 0;
    float respawnedCooldown = 0;

    bool previousOnLeftWall = false;
    bool previousOnRightWall = false;
    bool previousOnCeiling = false;
    bool previousOnGround = true;

    float runTimer = 0;
    bool runStopPlayed = false;

	float totalTime = 0;

    public static AudioSource leftOverMirrorDeathSound = null;

    // Use this for initialization
    void Start()
    {
		player = Globals.player.GetComponent<MyCharacterController>();
        player.jump += PlayerJumped;
        player.Killed += PlayerKilled;

        runStartVolume = run.volume;
    }

    private void PlayerJumped()
    {
        jumpSound.Play();
        jumpCoolDown = 0.2f;
    }

    private void PlayerRespawned()
    {
        // The respawn sound reuses the death source with respawnClip swapped in; in mirror mode
        // nothing is played here.
        respawnedCooldown = 0.8f;

        respawn.time = 0.1f;

		if (!MirrorModeManager.mirrorModeActive)
		{
			death.Stop();
			death.clip = respawnClip;
			death.pitch = respawnPitch;
			death.volume = respawnVolume;
			death.Play();
		}
    }

    private void PlayerKilled()
    {

		death.Stop();

		if (!MirrorModeManager.mirrorModeActive)
		{
			death.clip = deathClip;
			death.pitch = deathPitch;
			death.volume = deathVolume;
		}
		else
		{
			death.clip = mirrorDeathClip;
			death.pitch = 1;
			death.volume = 0.7f;
			death.GetComponent<AudioSync>().SetNewStartVolume(death.volume);
			// The mirror death source is unparented, and a reference to it is kept in
			// leftOverMirrorDeathSound.
			death.transform.parent = null;
			death.gameObject.AddComponent<GlobalsSounds>();
			leftOverMirrorDeathSound = death;
		}

        death.Play();

        playRespawnSound = true;
        // The respawn sound is due 0.25 s before the Death component's respawn time;
        // timeUntilRespawn 1.0 starts the countdown at 0.75.
        playRespawnTimer = Globals.player.GetComponent<Death>().timeUntilRespawn - 0.25f;
    }

    /// <summary>
    /// The countdown only decreases while a kill has set playRespawnSound, and reaching zero calls
    /// PlayerRespawned.
    /// </summary>
    public float GetPlayRespawnTimer()
    {
        return playRespawnTimer;
    }

    public void SetPlayRespawnTimer(float seconds)
    {
        playRespawnTimer = seconds;
    }

    private Vector2 prevVelocity = new Vector2();

    private void FixedUpdate()
    {
		// For the first 0.4 s of accumulated time nothing plays and the previous-contact flags are
		// not updated. Inside FixedUpdate, Time.deltaTime returns the fixed step.
		totalTime += Time.deltaTime;
		if (totalTime < 0.4f)
		{
			return;
		}

        if (playRespawnSound){
            playRespawnTimer -= Time.deltaTime;
            if (playRespawnTimer <= 0){
                playRespawnSound = false;
                PlayerRespawned();
            }
        }

        float vel = player.GetVelocity().x - player.GetGroundVelocity().x;

		if (!player.IsOnGround ())
        {
			inAirTimer += Time.deltaTime;
        }

		jumpCoolDown -= Time.deltaTime;
		respawnedCooldown -= Time.deltaTime;

		if (!player.IsOnGround())
        {
            // After 0.2 s airborne, the run loop fades at 0.75 volume per second and stops at
            // zero; from 0.6 it is silent after 0.8 s.
            if (inAirTimer > 0.2f)
            {
                run.volume = Mathf.Max(0, run.volume - Time.deltaTime*0.75f);
                if (run.volume <= 0)
                {
                    run.Stop();
                }
            }

            if (!previousOnLeftWall && player.IsTouchingWallLeft())
            {
                land_wall.Play();
            }

            if (!previousOnRightWall && player.IsTouchingWallRight())
            {
                land_wall.Play();
            }

            // A ceiling hit uses the floor sound, and only when the previous step's vertical
            // velocity was not downward.
            if (!previousOnCeiling && player.IsTouchingCeiling() && prevVelocity.y >= 0)
            {
                land_floor.Play();
            }
        }
        else
        {
            inAirTimer = 0;

            if (!previousOnGround)
            {
				// Floor landing is silent within 0.2 s of a jump, within 0.8 s of a respawn, or
				// before 0.1 s of music time.
				if (jumpCoolDown <= 0 && Globals.musicTimeSinceLevelLoad > 0.1f && respawnedCooldown <= 0)
                {
                    land_floor.Play();
                }
            }

            if (!previousOnLeftWall && player.IsTouchingWallLeft())
            {
                land_wall.Play();
            }

            if (!previousOnRightWall && player.IsTouchingWallRight())
            {
                land_wall.Play();
            }

            // Start and stop use different speed thresholds (0.5 and 0.4), so a speed between them
            // changes nothing and the loop does not flicker.
            if (Mathf.Abs(vel) > 0.5 && Mathf.Abs(PlayerInput.GetHorizontalStick()) > 0.33f)
            {
                runStopPlayed = false;
                // The loop restarts only once runTimer exceeds 0.05; runTimer then drops to 0, so
                // runFadeOutCurve is evaluated from the start of each loop.
                if (!run.isPlaying && runTimer > 0.05f)
                {
                    run.Play();
                    runTimer = 0;
                }

                runTimer = Mathf.Max(0, runTimer + Time.deltaTime);
                run.volume = runStartVolume*runFadeOutCurve.Evaluate(runTimer);
            }
            else if (Mathf.Abs(vel) < 0.4f && Mathf.Abs(PlayerInput.GetHorizontalStick()) < 0.33f && run.isPlaying)
            {
                if (!runStopPlayed)
                {
                    // Against a wall the stop sound is skipped, but runStopPlayed is still set, so
                    // it is not tried again until running resumes.
                    if (!player.IsTouchingWallLeft() && !player.IsTouchingWallRight())
                    {
                        runStop.Play();
                    }

                    runStopPlayed = true;
                }

                run.volume = Mathf.Max(0, run.volume - Time.deltaTime * 0.75f);
                if (run.volume <= 0)
                {
                    run.Stop();
                }
            }
        }

		previousOnGround = player.IsOnGround();
        previousOnLeftWall = player.IsTouchingWallLeft();
        previousOnRightWall = player.IsTouchingWallRight();
        previousOnCeiling = player.IsTouchingCeiling();

        prevVelocity = player.GetVelocity();
    }
}
