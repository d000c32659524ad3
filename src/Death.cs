/*
 * Runs the player's death and respawn, registering itself in Globals.death and starting when the
 * player's Killed event fires. Each physics step picks a normal or a mirrored update, based on
 * whether the camera is mirrored. The normal path fades the player out while a timer runs down,
 * then moves the camera, respawns the player, runs a faster second countdown and resumes play. The
 * mirrored path grows the player and loads the menu level. Registered AudioDeathMods are told when
 * each phase starts, runs and ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class Death : MonoBehaviour
{
    public float timeUntilRespawn = 0.5f;
    private bool deathActive = false;
    private bool respawnCharacterActive = false;
    private float timer = 0;
    private Vector3 spawnPos;
    private CameraScript cameraScript;
    private MyCharacterController player;
    private List<AudioDeathMod> mods = new List<AudioDeathMod>();
    private const float downsampleValue = 75;
    private const float deathDroneVolume = 0.14f;
    public CameraZone mirrorDeathCamera;
    private bool beatSynced = false;
    private bool waitForBeatSync = false;

    void Awake()
    {
        Globals.death = this;
    }

	// Use this for initialization
	void Start ()
    {
        player = Globals.player.GetComponent<MyCharacterController>();
        player.Killed += DeathEvent;
        Globals.beatMaster.onBeat += OnBeat;
        cameraScript = Globals.Camera.GetComponent<CameraScript>();
	}

    public void AddDeathMod(AudioDeathMod mod)
    {
        mods.Add(mod);
    }

    public void DeathEvent()
    {
        // The spawn point comes from the current savepoint, adjusted to the ground if the
        // savepoint asks for that, and the savepoint is notified after the death has started.
        var savepoint = Globals.levelsManager.GetSavepoint();
        var properGroundSpawnPos = player.GetProperGroundSpawnPos(savepoint.transform.position, savepoint.spawnPlayerOnGround);
        StartDeath(properGroundSpawnPos);
        savepoint.PlayerSpawnedAtThisSavepoint();
    }

    public void StartDeath(Vector3 spawnPos)
    {
        // A second death is ignored while either the fade-out or the respawn phase is still
        // running.
        if (!deathActive && !respawnCharacterActive)
        {
            this.spawnPos = spawnPos;

            deathActive = true;
            timer = timeUntilRespawn;

            for (int i = 0; i < mods.Count; i++)
            {
                AudioDeathMod mod = mods[i];
                mod.StartDeathMod();
            }

            //MirrorDeath hack
            if (cameraScript.IsCameraMirrored())
            {
                // While the camera is mirrored, FixedUpdate runs MirrorDeathUpdate, which ends by
                // loading the menu level instead of respawning.
                MirrorModeManager.respawnFromMirror = true;
                mirrorDeathCamera.EnableBlendIn();
            }
        }
    }

    void OnBeat(int index)
    {
        // Beats with index 4, 5 or 6 are ignored, and any other beat marks the sync only while it
        // is being waited for.
        if (index == 4 || index == 5 || index == 6)
            return;

        if (waitForBeatSync && !beatSynced)
        {
            beatSynced = true;
        }
    }

    /// <summary>
    /// Overwrites the countdown of whichever phase is running at the time.
    /// </summary>
    public void SetTimer(float seconds)
    {
        timer = seconds;
    }

    public void SkipBeatSync()
    {
        beatSynced = true;
    }


    void NormalDeathUpdate()
    {
        if (deathActive)
        {
            timer -= Time.deltaTime;
            // Progress rises from 0 to 1 as the timer falls: with timeUntilRespawn 0.5 and the
            // timer at 0.25, the death value is 0.5 × 80 = 40.
            Globals.colorChangeSystem.UpdateDeathValue(Mathf.InverseLerp(timeUntilRespawn, 0f, timer) * 80);

            int i = 0;
            for (; i < mods.Count; i++)
            {
                AudioDeathMod mod = mods[i];
                mod.UpdateDeathMod(Mathf.InverseLerp(timeUntilRespawn, 0f, timer));
            }

            player.SetVisible(false);
            player.SetAlpha(0);

            if (timer <= 0.0f)
            {
                waitForBeatSync = true;
            }

            if (timer <= 0)
            {
                beatSynced = false;
                waitForBeatSync = false;

                Vector3 cameraPos = Globals.Camera.transform.position;
                var pos = spawnPos;
                var savepoint = Globals.levelsManager.GetSavepoint();

                if (savepoint.spawnPlayerOnGround)
                {
                    pos = player.GetProperGroundSpawnPos(spawnPos, true);
                }

                // The camera's x always follows the spawn point plus its offset, while y follows
                // only when the lock fraction is zero or below.
                cameraPos.x = pos.x + cameraScript.GetCurrentOffset().x;
                if(cameraScript.GetLockFraction() <= 0)
                    cameraPos.y = pos.y + cameraScript.GetCurrentOffset().y;
                Globals.Camera.transform.position = cameraPos;
                cameraScript.Pause();
                player.RespawnPlayerCharacter(spawnPos, savepoint.spawnPlayerOnGround);
                player.SetVisible(false);
                player.SetAlpha(0);

                deathActive = false;
                // Moves on to the respawn phase with a fresh timer, which that phase counts down
                // three times as fast.
                respawnCharacterActive = true;

                for (i = 0; i < mods.Count; i++)
                {
                    AudioDeathMod mod = mods[i];
                    mod.EndDeathMod();
                }

                timer = timeUntilRespawn;
            }
        }
        else if (respawnCharacterActive)
        {
            timer -= Time.deltaTime * 3;
            // The value falls as the timer runs out: at the start of the phase timer × 0.75 is
            // 0.75 of timeUntilRespawn, giving 22.5, which drops to 0 at the end.
            Globals.colorChangeSystem.UpdateDeathValue(Mathf.InverseLerp(0, timeUntilRespawn, timer * 0.75f) * 30f);

            if (timer <= 0)
            {
                for (int i = 0; i < mods.Count; i++)
                {
                    //Trigger event at end of transition so that reenable spark and trigger sound
                    //can wait for that moment.
                    AudioDeathMod mod = mods[i];
                    mod.EndDeathModFinished();
                }

                player.ResumeAfterDeath();
                player.SetVisible(true);
                player.SetAlpha(1);

                cameraScript.Resume();

                respawnCharacterActive = false;
            }
        }
    }

    /// <summary>
    /// The timer runs at 1.5 times real speed and keeps going below zero, so with timeUntilRespawn
    /// 0.5 the menu loads about one second after death.
    /// </summary>
    void MirrorDeathUpdate()
    {
         if (deathActive)
         {
             //Update deathboy...

             timer -= Time.deltaTime * 1.5f;

             int i = 0;
             for (; i < mods.Count; i++)
             {
                 AudioDeathMod mod = mods[i];
                mod.UpdateDeathMod(Mathf.InverseLerp(timeUntilRespawn, 0f, timer));
             }

             // Example: with timeUntilRespawn 0.5 and the timer at 0.25, growFraction is 0.24 /
             // 0.49 ≈ 0.49, so the scale is about 49.5.
             var growFraction = Mathf.InverseLerp(timeUntilRespawn - 0.01f, 0f, timer);

             //Reset color...

             player.visualPlayer.SetColor(Color.white, 1f);

             //Expand deathboy...
             var scale = player.transform.localScale;
             scale.x = Mathf.Lerp(1, 100, growFraction);
             scale.y = Mathf.Lerp(1, 100, growFraction);
             player.transform.localScale = scale;

             //Reposition deathboy, so that it doesn't clip through camera...
             var deathBoyPos = player.visualPlayer.transform.position;
             // Keeps the visual player 11 units from the camera along z.
             deathBoyPos.z = Globals.Camera.transform.position.z + 11f;
             player.visualPlayer.transform.position = deathBoyPos;

             if(timer <= -1.0f)
             {
                 Application.LoadLevel("Level_Menu");
             }
         }
    }

    /// <summary>
    /// The camera's mirror state is checked again on every physics step.
    /// </summary>
    void FixedUpdate()
    {
        if (!cameraScript.IsCameraMirrored())
        {
            NormalDeathUpdate();
        }
        else
        {
            MirrorDeathUpdate();
        }
    }
}
