/*
 * Passes laser hits on this collider to the assigned gravity boss, so they count as boss hits.
 */
using UnityEngine;

public class GravityBossExtraHitTrigger: MonoBehaviour, IWeaponLaserReceiver {
    public GravityBoss gravityBoss;
    
    void Start() {
        
    }
    
    void Update() {
        
    }

    public void LaserHit (Weapon laser) {
        gravityBoss.LaserHit(laser);
    }
}
