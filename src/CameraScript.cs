/*
 * Moves an orthographic camera to follow a target plus an offset; the offset's z sets the
 * orthographic size, and the camera's own z never changes. Other scripts steer it through the
 * setters: per-axis locks that freeze x or y and ease back over half a second when released, a
 * lock transform that pulls y toward itself, and pause. It also handles mirror mode by flipping
 * the projection's x axis, and it runs the shared resolution handling every frame.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour {

    public GameObject targetObject;
    public Vector3 defaultOffset;
    
    Vector3 currentOffset;
    bool paused = false;
    
    public Vector3 cheatOffset;

    public Transform lockTargetY;

    Camera cameraComponent;
    bool cameraIsMirrored = false;
    bool xAxisLocked = false;
    bool yAxisLocked = false;
    float xUnlockFraction;
    float yUnlockFraction;

    float lockFrac = 0f;

    bool setZoomHard = false;

    ResolutionHandler resolutionHandler = new ResolutionHandler();



    void Awake() {
        resolutionHandler.Init();

        if (MirrorModeManager.mirrorModeActive && Application.loadedLevelName != "Level_Menu") {
            MirrorCamera();
        }

        cameraComponent = GetComponent<Camera>();       
    }


	void Start () {
        currentOffset = defaultOffset;

        if (cameraIsMirrored) {
            AudioListener audioListener = Globals.player.GetComponentInChildren<AudioListener>();
            // Turning the listener 180 degrees about y swaps its left and right ears to match the
            // flipped picture.
            audioListener.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
        }


	}

    public bool IsCameraMirrored() {
        return cameraIsMirrored;
    }

    void OnPreRender() {
        if (cameraIsMirrored) {
            // A flipped x axis reverses triangle winding, so backface culling is inverted while
            // the mirrored camera draws.
            GL.SetRevertBackfacing(true);
            MirrorCamera();
        }
    }

    void OnPostRender() {
        if (cameraIsMirrored) {
            GL.SetRevertBackfacing(false);
            // Each MirrorCamera call flips the current matrix, so the matrix is reset to default
            // first; the camera then leaves each render with exactly one flip applied.
            GetComponent<Camera>().ResetProjectionMatrix();
            MirrorCamera();
        }
    }

    public void MirrorCamera() {
        Matrix4x4 mat = GetComponent<Camera>().projectionMatrix;
        mat *= Matrix4x4.Scale(new Vector3(-1, 1, 1));
        GetComponent<Camera>().projectionMatrix = mat;
        cameraIsMirrored = true;
    }

    public Vector3 GetCurrentOffset() {
        return currentOffset;
    }

    public void SetCurrentOffset(Vector3 offset) {
        currentOffset = offset;
    }

    public void SetXAxisLock(bool lockValue) {
        xAxisLocked = lockValue;
        // Starts the half-second ease back from the held x to the followed x.
        if (!lockValue)
            xUnlockFraction = 1f;
    }

    public bool GetXAxisLocked() {
        return xAxisLocked;
    }

    public void SetYAxisLock(bool lockValue) {
        yAxisLocked = lockValue;
        if (!lockValue)
            yUnlockFraction = 1f;
    }

    public bool GetYAxisLocked() {
        return yAxisLocked;
    }

    void UpdateCheat() {
    }

    public void Pause() {
        paused = true;
    }

    public void Resume() {
        paused = false;
    }

    public void DoUpdate() {

        Update();
    }

    public void SetLockTargetY(Transform lockY) {
        lockTargetY = lockY;
    }

    public void SetLockFraction(float frac) {
        lockFrac = frac;
    }

    public float GetLockFraction() {
        return lockFrac;
    }

    public void SetZoomHard(bool zoomHard) {
        setZoomHard = zoomHard;
    }

    void Update() {
        if (cameraIsMirrored) {
            GL.SetRevertBackfacing(true);
            MirrorCamera();
        }

        resolutionHandler.HandleWindowResize();

        if (targetObject == null)
            return;

        UpdateCheat();

        Vector3 pos = targetObject.transform.position;

        // Without a lock transform the pull is cleared, so lockTargetY is never read while it is
        // null.
        if (lockTargetY == null)
            lockFrac = 0f;

        if(lockFrac > 0) {
            // Example: a lockFrac of 0.5 puts y midway between the target and the lock transform.
            pos.y = Mathf.Lerp(pos.y, lockTargetY.position.y, lockFrac);
        }

        if(!paused) {

            Vector3 newPos = pos + currentOffset + cheatOffset;
            // The camera keeps its own z; the offset's z feeds only the orthographic size below.
            newPos.z = transform.position.z;

            if(xAxisLocked) {
                newPos.x = transform.position.x;
            }
            else if(xUnlockFraction > 0f) {
                // Drops by 2 per second, so the ease lasts 0.5 s; after 0.25 s the fraction is
                // 0.5, and that frame covers half the gap from the current x.
                xUnlockFraction -= Time.deltaTime * 2f;
                newPos.x = Mathf.Lerp(transform.position.x, newPos.x, 1f - xUnlockFraction);
            }

            if(yAxisLocked) {
                newPos.y = transform.position.y;
            }
            else if(yUnlockFraction > 0f) {
                yUnlockFraction -= Time.deltaTime * 2f;
                newPos.y = Mathf.Lerp(transform.position.y, newPos.y, 1f - yUnlockFraction);
            }

            transform.position = newPos;

            if (!setZoomHard) {
                // Lerp clamps its weight, so at a rate of 20 per second any frame of 50 ms or
                // longer snaps straight to the target size.
                cameraComponent.orthographicSize = Mathf.Lerp(
                    cameraComponent.orthographicSize, (currentOffset.z + cheatOffset.z), 20 * Time.deltaTime);

            } else {
                cameraComponent.orthographicSize = (currentOffset.z + cheatOffset.z);
            }
        }
    }

    void OnApplicationFocus(bool hasFocus) {
        // Hides the cursor on every focus change, whether focus is gained or lost.
        Cursor.visible = false;
    }   
}
