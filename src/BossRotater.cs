/*
 * Hides a boss part and its laser at start and parks it startDist along its up axis from where it
 * was placed. After EnterScene, Update slides it back over one second. A laser hit tints it black
 * and raises bossHit for listeners.
 */
using UnityEngine;

public class BossRotater: MonoBehaviour, IWeaponLaserReceiver {
    const float startDist = 5f;
    public GameObject laserBeam;
    Vector3 startDiff;
    bool isActive;
    float activeTimer;
    public event BossRotaterEvent bossHit;
    Vector3 startPos;
    bool hasEntered;

    void Start() {
        DeactivateLaser();
        gameObject.SetActive(false);
        // The offset is taken before the move, so startPos holds the placed position and the slide
        // in Update ends exactly there.
        startDiff = transform.up * startDist;
        startPos = transform.position;
        transform.position += startDiff;
    }

    public void LaserHit (Weapon laser) {
        GetComponent<Renderer>().material.color = Color.black;
        if (bossHit != null) {
            bossHit(this);
        }
    }
    
    public void EnterScene () {
        gameObject.SetActive(true);
        isActive = true;
    }
    
    public void ActivateLaser() {
        laserBeam.GetComponent<Renderer>().enabled = true;
        laserBeam.GetComponent<Killer>().SetKillerEnabled(true);
    }
    
    public void DeactivateLaser() {
        laserBeam.GetComponent<Renderer>().enabled = false;
        laserBeam.GetComponent<Killer>().SetKillerEnabled(false);
    }
    
    void Update() {
        if (isActive) {
            activeTimer += Time.deltaTime;
            if (!hasEntered) {
                // InverseLerp over 0 to 1 clamps, so progress equals activeTimer until one second;
                // 0.25 s puts it a quarter of the way in.
                float progress = Mathf.InverseLerp(0, 1, activeTimer);
                transform.position = Vector3.Lerp(startPos + startDiff, startPos, progress);
                if (progress >= 1) {
                    hasEntered = true;
                }
            }
        }
    }
    
    public delegate void BossRotaterEvent (BossRotater boss);
}
