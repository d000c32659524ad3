/*
 * Drives one background cube through timed phases by keeping the current phase method in myState
 * and calling it each Update with a running stateTimer. Each Set method picks a phase, resets the
 * timer and snaps the z rotation. A phase does nothing until stateTimer passes delay, then maps
 * progress over rotationTime through the curves. Update only runs once SetSpawnCubesState has
 * marked the cube spawned. It also keeps local z tied to world scale and hides the renderer once
 * the cube grows past 50.
 */
using UnityEngine;

public class BossRotaterBGCube: MonoBehaviour {
    public AnimationCurve rotationCurve;
    public AnimationCurve theEndFadeInCurve;
    MyState myState;
    delegate void MyState ();
    float stateTimer = 0;
    float delay = 0;
    float rotationAmount = 0;
    float rotationTime = 0;
    float targetScale = 0;
    
    bool isSpawned = false;
    bool useAnimationCurve;
    public event rotationJumpEvent preRotJump;
    float finalRotationStartRot;
    bool finalRotationActive;
    bool endRotationStarted;

    void Start() {
        
    }

    public void SetSpawnCubesState (float delay, float rotationTime, float rotationAmount, float targetScale, Color color, Color killColor) {
        this.delay = delay;
        this.rotationTime = rotationTime;
        this.rotationAmount = rotationAmount;
        this.targetScale = targetScale;
        myState = SpawnCubesState;
        stateTimer = 0;
        transform.rotation = Quaternion.identity;
        GetComponent<Renderer>().material.color = color;
        GetComponent<Renderer>().material.SetColor("_DeathColor", killColor);
        this.rotationAmount = 180;
        isSpawned = true;
    }
    
    void SpawnCubesState () {
        if (stateTimer > delay) {
            float p = Mathf.InverseLerp(delay, delay+rotationTime, stateTimer);
            p = rotationCurve.Evaluate(p);
            Vector3 eulers = transform.localRotation.eulerAngles;
            eulers.z = p * rotationAmount;
            transform.localRotation = Quaternion.Euler(eulers);
            // Scale grows from zero to targetScale on x and y while z ends at 0.75, using the same
            // curved progress as the spin.
            Vector3 scale = Vector3.Lerp(Vector3.zero, new Vector3(targetScale, targetScale, 0.75f), p);
            transform.localScale = scale;
        }
    }
    
    /// <summary>
    /// This sets up the rotation phase, then replaces its zero start with startRot.
    /// InitialRotationState adds finalRotationStartRot to each frame's angle, so the spin runs from
    /// startRot to startRot plus rotationAmount.
    /// </summary>
    public void SetFinalRotation (float delay, float rotationTime, float startRot, float rotationAmount, bool useAnimationCurve = true) {
        SetInitialRotationState(delay, rotationTime, rotationAmount, useAnimationCurve);
        finalRotationStartRot = startRot;
        Vector3 eulers = transform.localRotation.eulerAngles;
        eulers.z = finalRotationStartRot;
        transform.localRotation = Quaternion.Euler(eulers);
        finalRotationActive = true;
    }
    
    public void SetInitialRotationState (float delay, float rotationTime, float rotationAmount, bool useAnimationCurve = true) {
        this.delay = delay;
        this.rotationTime = rotationTime;
        this.rotationAmount = rotationAmount;
        this.useAnimationCurve = useAnimationCurve;
        myState = InitialRotationState;
        stateTimer = 0;
        Vector3 eulers = transform.localRotation.eulerAngles;
        eulers.z = 0;
        transform.localRotation = Quaternion.Euler(eulers);
        // Listeners receive the rotation after z has been zeroed.
        if (preRotJump != null) {
            preRotJump(transform.localRotation);
        }
    }
    
    public void ResetRot () {
        myState = null;
        stateTimer = 0;
        rotationAmount = 0;
        Vector3 eulers = transform.localRotation.eulerAngles;
        eulers.z = 0;
        transform.localRotation = Quaternion.Euler(eulers);
    }
    
    /// <summary>
    /// Returns the phase's angle without the start offset or fade-in: 0 up to delay, otherwise
    /// progress times rotationAmount. For example, delay 1, rotationTime 2 and stateTimer 2 give p
    /// 0.5, which is curved first if enabled.
    /// </summary>
    public float GetCurrentRot () {
        if (stateTimer <= delay) {
            return 0;
        }else {
            float p = Mathf.InverseLerp(delay, delay+rotationTime, stateTimer);
            if (useAnimationCurve) {
                p = rotationCurve.Evaluate(p);
            }
            return p * rotationAmount;
        }
    }
    
    void InitialRotationState () {
        if (stateTimer > delay) {
            float p = Mathf.InverseLerp(delay, delay+rotationTime, stateTimer);
            float fadeIn = 1f;
            // fadeIn multiplies only the curved value; with useAnimationCurve false the linear p
            // is used and the fade curve has no effect.
            if (finalRotationActive) {
                fadeIn = theEndFadeInCurve.Evaluate(p);
            }
            if (useAnimationCurve) {
                p = rotationCurve.Evaluate(p)*fadeIn;
            }
            Vector3 eulers = transform.localRotation.eulerAngles;
            eulers.z = p * rotationAmount + finalRotationStartRot;
            transform.localRotation = Quaternion.Euler(eulers);
        }
    }
    
    void EndRotationStarted () {
        endRotationStarted = true;
    }

    void Update() {
        if (isSpawned) {
            if (myState != null) {
                stateTimer += Time.deltaTime;
                myState();
            }
            if (!endRotationStarted) {
                Vector3 p = transform.localPosition;
                // Pushes the cube along local z by a quarter of its world x scale, as long as
                // endRotationStarted is false.
                p.z = transform.lossyScale.x * 0.25f;
                transform.localPosition = p;
            }
            if (GetComponent<Renderer>().enabled) {
                // Once the renderer is hidden this check is skipped; nothing here turns it back
                // on.
                if (transform.lossyScale.x > 50) {
                    GetComponent<Renderer>().enabled = false;
                }
            }
        }
    }
    
    public delegate void rotationJumpEvent (Quaternion q);
}
