/*
 * Blends the shared CameraScript offset toward this zone's target, or back to the camera's
 * default, either from a player trigger or through EnableBlendIn and EnableBlendOut. Each blend
 * starts from whatever offset the camera has at that moment, so an interrupted blend carries on
 * without a jump. An optional lock transform is handed to the camera on blend in, and its pull
 * eases in with the blend. On blend out the pull eases out again and the lock is cleared at the
 * end.
 */
using UnityEngine;

public class CameraZone : MonoBehaviour {

    public float blendInTime = 2f;
    public float blendOutTime = 2f;

    public Vector3 zoneTarget;

    public bool useAnimationCurve;
    public AnimationCurve animationCurve;
    
    public bool activateUsingTrigger = false;
    public bool dontDeactiveUsingTrigger = false;
    public bool onlyTriggerOnce = false;

    public bool setNewDefault = false;
    public Vector3 newDefault;

    public bool neverFinishBlend = false;

    Vector3 startOffsetValue;
    Vector3 targetOffsetValue;
    
    float fraction;
    bool blendIsActive = false;
    float currentBlendTime;
    bool hasBeenTriggered = false;

    public Transform lockTargetY;

    CameraScript cameraScript;
    bool blendingOut = false;

	void Start () {
        cameraScript = Globals.Camera.GetComponent<CameraScript>();
	}
	
	void Update () {
        if (blendIsActive) {

            if (neverFinishBlend && !blendingOut)
                targetOffsetValue = zoneTarget;

            // A blend time of 0 makes this infinite, which the Min clamps to 1, so the blend ends
            // in a single frame.
            fraction += Time.deltaTime / (currentBlendTime);
            fraction = Mathf.Min(1f, fraction);
            // Sine ease, equal to (1 - cos(pi f)) / 2: f = 0.25 gives about 0.15 and f = 0.5 gives
            // 0.5.
            float easedFraction = (Mathf.Sin(-(Mathf.PI/2f) + fraction * Mathf.PI) + 1f) * 0.5f;

            if (useAnimationCurve)
                easedFraction = animationCurve.Evaluate(fraction);

            Vector3 interpolatedOffsetValue = Vector3.Lerp(startOffsetValue, targetOffsetValue, easedFraction);
            cameraScript.SetCurrentOffset(interpolatedOffsetValue);

            if(lockTargetY != null) {


                cameraScript.SetLockFraction(easedFraction);

                // Blending out reverses the pull, from full at the start to none at the end.
                if (blendingOut)
                    cameraScript.SetLockFraction(1f - easedFraction);
                
            }

            // With neverFinishBlend the blend in stays active and re-reads zoneTarget so edits to it
            // keep applying; a blend out still finishes.
            if (fraction >= 1f && (!neverFinishBlend || blendingOut)) {
                blendIsActive = false;

                if (blendingOut && lockTargetY != null) {
                    cameraScript.SetLockTargetY(null);
                }
            }
        }
	}

    public void EnableBlendIn() {
        blendIsActive = true;
        startOffsetValue = cameraScript.GetCurrentOffset();
        targetOffsetValue = zoneTarget;
        currentBlendTime = blendInTime;
        fraction = 0f;

        if (lockTargetY != null)
            cameraScript.SetLockTargetY(lockTargetY);

        // Changing the default here means a later blend out returns to the new default.
        if(setNewDefault)
            cameraScript.defaultOffset = newDefault;

        blendingOut = false;
    }

    public void EnableBlendOut() {
        blendIsActive = true;
        startOffsetValue = cameraScript.GetCurrentOffset();
        // The default is read only here, so changes to it during the blend out are not followed.
        targetOffsetValue = cameraScript.defaultOffset;
        currentBlendTime = blendOutTime;
        fraction = 0f;

        blendingOut = true;
    }

    public void Cancel() {
        blendIsActive = false;
        // Leaves the camera offset wherever the blend stopped.
        fraction = 0f;
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (activateUsingTrigger == false)
            return;
        if (hasBeenTriggered && onlyTriggerOnce)
            return;

        // The player is recognised by the GameObject of the collider's attached Rigidbody2D.
        if (collider.attachedRigidbody != null && Globals.player == collider.attachedRigidbody.gameObject) {
            hasBeenTriggered = true;
            EnableBlendIn();
        }
    }

    void OnTriggerExit2D(Collider2D collider) {
        if (activateUsingTrigger == false)
            return;

        if (dontDeactiveUsingTrigger)
            return;

        if (collider.attachedRigidbody != null && Globals.player == collider.attachedRigidbody.gameObject) {
            EnableBlendOut();
        }
    }
}
