/*
 * Wraps a floor's Killer and Renderer so the floor can be shown with or without killing, armed
 * later, hidden or reset. isActive tracks whether the floor is shown.
 */
using UnityEngine;

public class GravityBossKillerFloor: MonoBehaviour {
    Killer killer;
    Renderer myRenderer;
    bool killerEnabled;
    bool isActive = false;

    void Start() {
        killer = GetComponent<Killer>();
        killer.SetKillerEnabled(false);
        myRenderer = GetComponent<Renderer>();
    }
    
    public void Reset() {
        killer.SetKillerEnabled(false);
        isActive = false;
        myRenderer.enabled = false;
        killerEnabled = false;
    }
    
    public bool IsActive() {
        return isActive;
    }
    
    /// <summary>
    /// The floor can be visible but harmless until EnableKiller arms it.
    /// </summary>
    public void EnableFloor(bool enableKiller) {
        myRenderer.enabled = true;
        killer.SetKillerEnabled(enableKiller);
        isActive = true;
    }
    
    public void EnableKiller () {
        killer.SetKillerEnabled(true);
    }
    
    public void DisableFloor() {
        myRenderer.enabled = false;
        killer.SetKillerEnabled(false);
        isActive = false;
    }
    
    void Update() {

    }
}
