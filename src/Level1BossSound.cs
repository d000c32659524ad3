/*
 * Switches the boss music layers on and off in step with the fight. It mutes and unmutes AudioSync
 * tracks in response to events from the player, the boss sequence, the first boss cube and its
 * graphics, and the laser weapon. Most reactions wait for firstHit. Once the bomber phase starts,
 * the hit and miss loops switch from the boss pair to the bomber pair, and two timers delay some
 * changes by half a second. A kill clears these flags, so the sequence starts over.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level1BossSound : MonoBehaviour {
    public AudioSyncLayer bossLayer;
    public AudioSync preBoss;
    public WeaponLaser weaponLaser;
    public BossCube firstBossCube;
    public BossGfx firstBossCubeGFX;
    public Level1BossSequence bossSequence;
    public AudioSync weaponLoop;
    public AudioSync respawnLoop;
    public AudioSync bossHitLoop;
    public AudioSync bossMissLoop;
    public AudioSync bomberHitLoop;
    public AudioSync bomberMissLoop;
    public List<BossCube> leftcubes;
    public List<BossCube> rightcubes;
    public AudioSync shootLeft;
    public AudioSync shootRight;
    public AudioSyncLayer bossFightFinishedSoundLayer;
    private float timeAfterFirstHit;
    private AudioSource respawnLoop_source;
    private MyCharacterController player;
    private AudioSource[] audioSourcesInChildren;
    private bool bomberStarted;
    private bool startShootSoundActive;
    private float startShootSoundTimer;
    private bool firstHit = false;

	void Start () {
        // If the component is not enabled when Start runs, nothing is subscribed and none of the
        // handlers below fire.
        if (!enabled) {
            return;
        }
        // Collected once here; OnWeaponHit stops every one of them.
        audioSourcesInChildren = GetComponentsInChildren<AudioSource>();
        player = Globals.player.GetComponent<MyCharacterController>();
        respawnLoop_source = respawnLoop.GetComponent<AudioSource>();
        firstBossCube.hit += OnFirstBossHit;
        firstBossCubeGFX.transformFinished += OnFirstBossCubeFinished;
        Globals.player.GetComponent<MyCharacterController>().Killed += new MyCharacterController.PlayerKilledHandler(OnKilled);
        Globals.player.GetComponent<MyCharacterController>().Respawned += new MyCharacterController.PlayerKilledHandler(OnRespawned);
        bossSequence.bossHit += OnBossCubeHit;
        weaponLaser.hitEvent += OnWeaponHit;
        weaponLaser.missEvent += OnWeaponMiss;
        weaponLaser.preShotEvent += OnWeaponPreShot;
        bossSequence.bomberStarted += OnBomberStarted;
        bossSequence.bossFightFinished += OnBossFinished;
	}

    void OnBossFinished () {
        bossLayer.Stop();
        bossFightFinishedSoundLayer.Play();
    }

    void OnKilled () {
        startShootSoundActive = false;
        startShootSoundTimer = 0;
        bomberStarted = false;
        firstHit = false;
        timeAfterFirstHit = 0;
    }

    void OnRespawned () {
        startShootSoundActive = false;
        bossLayer.Mute();
        shootLeft.Mute();
        shootRight.Mute();
        // respawnLoop becomes audible again only if its source is already playing.
        if (respawnLoop_source.isPlaying) {
            respawnLoop.UnMute();
        }
    }

    /// <summary>
    /// Ignored before the first hit. Otherwise it arms the half-second delay in FixedUpdate that
    /// unmutes both shoot layers.
    /// </summary>
    void OnFirstBossCubeFinished () {
        if (!firstHit) {
            return;
        }
        startShootSoundActive = true;
        startShootSoundTimer = 0;
    }

    void OnFirstBossHit (BossCube cube) {
        preBoss.Stop();
        bossHitLoop.UnMute();
        respawnLoop.Mute();
        firstHit = true;
        // Started and muted at once. After firstHit, OnWeaponPreShot only ever mutes it.
        weaponLoop.Play();
        weaponLoop.Mute();
    }

    /// <summary>
    /// Skips the first cube, the bomber phase and a dead player. Each side's shoot layer stays
    /// audible only while that side still has an undamaged cube.
    /// </summary>
    void OnBossCubeHit (BossCube cube) {
        if (cube == firstBossCube || bomberStarted) {
            return;
        }
        if (player.IsDead()) {
            return;
        }
        shootLeft.Mute();
        shootRight.Mute();

        for (int i = 0; i < leftcubes.Count; i++) {
            BossCube checkCube = leftcubes[i];
            if (!checkCube.IsDamaged()) {
                shootLeft.UnMute();
                break;
            }
        }

        for (int i = 0; i < rightcubes.Count; i++) {
            BossCube checkCube = rightcubes[i];
            if (!checkCube.IsDamaged()) {
                shootRight.UnMute();
                break;
            }
        }
    }

    void OnBomberStarted () {
        bossHitLoop.Mute();
        bossMissLoop.Mute();
        bomberHitLoop.UnMute();
        bomberStarted = true;
        shootLeft.Mute();
        shootRight.Mute();
    }

    void OnWeaponPreShot (bool charging) {
        // The weapon loop is audible only before the first hit, and only on a pre-shot with charging
        // true.
        if (!firstHit && charging) {
            weaponLoop.UnMute();
        } else {
            weaponLoop.Mute();
        }
    }

    void OnWeaponHit() {
        // Every child source is stopped on each hit, even within the first half-second.
        foreach (AudioSource audioSource in audioSourcesInChildren) {
            audioSource.Stop();
        }

        // Within 0.5 s of the first hit the loops are not switched; for example, a hit 0.3 s in
        // only stops the sources. At exactly 0.5 s a hit switches the loops, while a miss needs
        // more than 0.5 s.
        if (timeAfterFirstHit < 0.5f) {
            return;
        }
        if (!bomberStarted) {
            bossHitLoop.UnMute();
            bossMissLoop.Mute();
        } else {
            bomberHitLoop.UnMute();
            bomberMissLoop.Mute();
        }
    }

    void OnWeaponMiss () {
        // Misses before the first hit leave the loops unchanged.
        if (!firstHit) {
            return;
        }
        if (timeAfterFirstHit > 0.5f) {
            if (!bomberStarted) {
                bossMissLoop.UnMute();
                bossHitLoop.Mute();
            } else {
                bomberHitLoop.Mute();
                bomberMissLoop.UnMute();
            }
        }
    }

    void FixedUpdate () {
        if (firstHit) {
            timeAfterFirstHit += Time.deltaTime;
        }

        if (startShootSoundActive) {
            startShootSoundTimer += Time.deltaTime;
            // Half a second after being armed, both shoot layers unmute unless the player is dead.
            // The flag clears either way, so this fires once per arming.
            if (startShootSoundTimer > 0.5f) {
                if (!player.IsDead()) {
                    shootLeft.UnMute();
                    shootRight.UnMute();
                }
                startShootSoundActive = false;
            }
        }
    }
}
