/*
 * Kills the player when they stay inside an active laser segment, and animates the segment's color
 * as it turns on or off. Trigger callbacks count the player's colliders inside the segment, and
 * respawning resets that count. FixedUpdate adds up contact time and calls Kill once it passes a
 * threshold. Update shows or hides the renderer based on whether the segment is in use, and blends
 * its color.
 */
using UnityEngine;

public class LaserBeamSegment : MonoBehaviour {
    bool isEnabled = true;
    private const float enableBlinkTime = 0.2f;
    public Material offMaterial;
    private Material startMaterial;
    private Color startColor;
    private Color offColor;
    private float enableBlinkTimer;

    private bool segmentInUse = false; //for the laser transformer, this lets each sub beam be either off or on

    private int playerProbesInside = 0;
    private float killTimer;

    void Awake() {
        // Cached here so EnableSegment can restore this material after DisableSegment swaps in
        // offMaterial.
        startMaterial = GetComponent<Renderer>().material;
        startColor = startMaterial.color;
    }

    void Start() {
        offColor = offMaterial.color;

        Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawn;
    }

    void OnRespawn() {
        // Clears the count so colliders that were inside at death don't carry over after respawn.
        playerProbesInside = 0;
    }

    public void EnableSegment() {
        isEnabled = true;
        GetComponent<Renderer>().material = startMaterial;
        enableBlinkTimer = enableBlinkTime;
    }

    public void DisableSegment() {
        isEnabled = false;
        GetComponent<Renderer>().material = offMaterial;
        enableBlinkTimer = enableBlinkTime;
    }

    public void SetSegmentInUse(bool inUse) {
        segmentInUse = inUse;
    }

    void OnTriggerEnter(Collider coll){
        if (coll.attachedRigidbody != null && coll.attachedRigidbody.gameObject == Globals.player) {
            playerProbesInside++;
        }
    }

    void OnTriggerExit(Collider coll){
        if (coll.attachedRigidbody != null && coll.attachedRigidbody.gameObject == Globals.player) {
            // The clamp stops the count going negative if an exit arrives after a respawn reset.
            playerProbesInside = Mathf.Max(0, playerProbesInside - 1);
        }
    }

    void FixedUpdate() {
        if (isEnabled && playerProbesInside > 0 && segmentInUse) 
            killTimer += Time.deltaTime;
        else
            killTimer = 0;

        // With a 0.02 s fixed step, the first step reaches only 0.02, so the kill comes on the
        // second step.
        if (killTimer > .02f)
            Globals.player.GetComponent<MyCharacterController>().Kill();
    }
    
    void Update() {
        if (segmentInUse)
            GetComponent<Renderer>().enabled = true;
        else
            GetComponent<Renderer>().enabled = false;
        
        if (isEnabled) {
            //light up the laser when turning on
            enableBlinkTimer -= Time.deltaTime;
            // The timer counting from 0.2 down to 0 maps to 0 to 1, so 0.1 left gives 0.5.
            // InverseLerp clamps, so the value stays at 1 once the timer goes below zero.
            float blinkFrac = Mathf.InverseLerp(enableBlinkTime, 0, enableBlinkTimer);
            GetComponent<Renderer>().material.color = Color.Lerp(Color.white, startColor, blinkFrac);

        } else {
            //fade out much quicker when turning off
            enableBlinkTimer -= Time.deltaTime*2.5f;
            float blinkFrac = Mathf.InverseLerp(enableBlinkTime, 0, enableBlinkTimer);
           
            GetComponent<Renderer>().material.color = Color.Lerp(startColor, offColor, blinkFrac);
        }
        
    }
}
