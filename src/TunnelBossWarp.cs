/*
 * Carries the player through a warp after a BossGate opens, and is driven by that gate's
 * color-sphere expanding event and two beat listeners. WarpStarted plays the sounds, pauses the
 * player and hides everything under the scale pivot. The next warp-in beat hides the gate's keys,
 * moves the player and camera here and shows the pivot again. UpdateScale then shrinks the pivot
 * while ramping up the scroll speed, hides the listed objects halfway through and resumes the
 * player at the end. The start-scroll beat starts scrolling and music and defers a global beat
 * reset to Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBossWarp : MonoBehaviour
{
    public BossGate beatSwitch;
    public Transform scalePivot;
    public AudioSyncLayer warpSound;
    public AudioSyncLayer gateOpened;
    public AudioSyncLayer musicLayer;
    public BeatListener warpInBeatListener;
    public BeatListener startScrollBeatListener;
    public FlyScrolling flyScrolling;

    public ColorChange backgroundColorChange;
    public Material menuGreyMaterial;

    public List<GameObject> objectsToNotRenderAfterWarp;
    private bool isStarted = false;
    private bool playerTeleported = false;
    private bool resetBeatMasterOnNextUpdate = false;
    /// <summary>
    /// Starting at -1 delays the shrink: at 1.8 per second the fraction stays 0 for about 0.56
    /// seconds and reaches 1 at about 1.67 seconds.
    /// </summary>
    private float scaleTimer = -1;
    private Renderer[] renderersUnderScalePivot;
    private bool scaleFinished = false;

    void Start()
    {
        // The warp begins only when the gate's sphere starts expanding, and the beat listeners act
        // on it after that.
        beatSwitch.colorSphere.colorSphereExpanding += WarpStarted;
        warpInBeatListener.onBeat += OnWarpIn;
        startScrollBeatListener.onBeat += OnStartScroll;
        renderersUnderScalePivot = scalePivot.GetComponentsInChildren<Renderer>();
    }

    void OnWarpIn()
    {
        // Acts only on the first warp-in beat after WarpStarted, because playerTeleported then
        // stays set.
        if (isStarted && !playerTeleported)
        {
            var keys = beatSwitch.GetAttachedKeys();

            for (int i = 0; i < keys.Count; i++)
            {
                GateKey key = keys[i];

                var keyRenderers = key.GetComponentsInChildren<Renderer>();

                foreach (Renderer rend in keyRenderers)
                {
                    rend.enabled = false;
                }
            }

            playerTeleported = true;
            Globals.player.transform.position = transform.position;
            CameraScript camScript = Globals.Camera.GetComponent<CameraScript>();
            var pos = Globals.player.transform.position;
            // The camera keeps its current offset from the player and its own z depth, so it lands
            // framing the player at once.
            pos.x += camScript.GetCurrentOffset().x;
            pos.y += camScript.GetCurrentOffset().y;
            pos.z = camScript.transform.position.z;
            camScript.transform.position = pos;
            for (int i = 0; i < renderersUnderScalePivot.Length; i++)
            {
                Renderer rend = renderersUnderScalePivot[i];
                rend.enabled = true;
            }
        }
    }

    void OnStartScroll()
    {
        flyScrolling.StartScrolling();
        musicLayer.Play();
        warpSound.Stop();
        // The global beat reset runs in the next Update, not inside this beat callback.
        resetBeatMasterOnNextUpdate = true;
    }

    void WarpStarted()
    {
        gateOpened.Play();
        warpSound.Play();
        isStarted = true;
        // The player's logic stays paused until UpdateScale finishes the shrink.
        Globals.player.GetComponent<MyCharacterController>().PauseLogic();
        for (int i = 0; i < renderersUnderScalePivot.Length; i++)
        {
            Renderer rend = renderersUnderScalePivot[i];
            rend.enabled = false;
        }
    }

    void UpdateScale()
    {
        if (!scaleFinished)
        {
            if (isStarted && playerTeleported)
            {
                scaleTimer += Time.deltaTime * 1.8f;
                // The timer is mapped over 0 to 2 and the scale runs from 9 down to 1: a timer of
                // 1 gives fraction 0.5 and scale 5.
                float fraction = Mathf.InverseLerp(0, 2.0f, scaleTimer);
                float scale = Mathf.Lerp(9f, 1f, fraction);
                scalePivot.localScale = new Vector3(scale, scale, 1);
                flyScrolling.SetScrollSpeedScale(fraction);
                if (fraction > 0.5f)
                {
                    // The first object's renderer acts as a once-only check, since this block
                    // disables every listed renderer and swaps the background material a single
                    // time.
                    if (objectsToNotRenderAfterWarp.Count > 0 && objectsToNotRenderAfterWarp[0].GetComponent<Renderer>().enabled == true)
                    {
                        for (int i = 0; i < objectsToNotRenderAfterWarp.Count; i++)
                        {
                            GameObject objectToHide = objectsToNotRenderAfterWarp[i];
                            objectToHide.GetComponent<Renderer>().enabled = false;
                            objectToHide.SetActive(false);
                        }

                        backgroundColorChange.targetColorMaterial = menuGreyMaterial;
                    }
                }

                if (fraction >= 1)
                {
                    // scaleFinished stops any further scaling and makes the resume call happen
                    // only once.
                    scaleFinished = true;
                    Globals.player.GetComponent<MyCharacterController>().ResumeLogic();
                }
            }
        }
    }

	// Update is called once per frame
	void Update ()
	{
        if (resetBeatMasterOnNextUpdate)
        {
            Globals.beatMaster.ResetGlobalBeat();
            resetBeatMasterOnNextUpdate = false;
        }

        UpdateScale();
	}
}
