/*
 * Runs a group of boss rotaters once ActivateRotaters is called. Half a second in it brings the
 * first list into the scene, and from two seconds it spins the whole group around the back axis.
 * Beat events switch the rotaters' lasers on and off, and a hit on any rotater in bossRotaters1
 * reverses the spin.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossRotatersCollection: MonoBehaviour {
    public List<BossRotater> bossRotaters1;
    public List<BossRotater> bossRotaters2;
    public BeatListener activateLasersBeat;
    public BeatListener deactivateLasersBeat;
    bool isActive;
    bool wave1Activated = false;
    float activeTimer;
    public float rotationSpeed = 1f;
    float rotationSign = 1f;
    float enterSceneFrac = 0f;
    
    void Start() {
        activateLasersBeat.onBeat += OnActivateLasers;
        deactivateLasersBeat.onBeat += OnDeactivateLasers;
        foreach (BossRotater r in bossRotaters1) {
            r.bossHit += OnBossHit;
        }
    }

    void OnBossHit (BossRotater rotater) {
        if (rotationSign > 0) {
            rotationSign = -1;
        }else {
            rotationSign = 1;
        }
    }
    
    void OnActivateLasers() {
        if (!isActive) return;
        foreach (BossRotater r in bossRotaters1) {
            r.ActivateLaser();
        }
    }
    
    void OnDeactivateLasers () {
        if (!isActive) return;
        foreach (BossRotater r in bossRotaters1) {
            r.DeactivateLaser();
        }
    }
    
    public void ActivateRotaters () {
        isActive = true;
    }

    void Update() {
        if (isActive) {
            activeTimer += Time.deltaTime;
            // enterSceneFrac reaches 1 two seconds after activation; the spin waits for it, while
            // the entry call fires at 0.5 s.
            enterSceneFrac = Mathf.InverseLerp(0f, 2, activeTimer);
            if (!wave1Activated && activeTimer >= 0.5f) {
                foreach (BossRotater r in bossRotaters1) {
                    r.EnterScene();
                }
                wave1Activated = true;
            }
            if (enterSceneFrac >= 1) {
                // The angle per frame is rotationSpeed times pi times deltaTime, and its sign
                // follows rotationSign.
                transform.RotateAround(Vector3.back, rotationSpeed * Time.deltaTime * Mathf.PI * rotationSign);
            }
        }
    }
}
