/*
 * Plays an end-of-level beam. When StartEffects runs, the player is hidden and paused. On each
 * physics step, the beam's width becomes beamCurve's value times its starting x scale, with alpha
 * equal to the same value. When the curve falls to 0, the beam is deactivated.
 */
using UnityEngine;

public class EndOfLevelEffects : MonoBehaviour
{
    public GameObject beamObject;
    public AnimationCurve beamCurve;

    float timer = 0f;
    bool beamStarted = false;
    float beamTimer = 0f;
    float beamWidth;
    MyCharacterController player;
    bool effectsStarted = false;

    void Start ()
    {
        player = Globals.player.GetComponent<MyCharacterController>();
        // The starting x scale is kept as the width that the curve multiplies.
        beamWidth = beamObject.transform.localScale.x;
        beamObject.GetComponent<Renderer>().enabled = false;
    }
    
    void StartEffects()
    {
        player.SetAlpha(0f);
        player.PauseControl();

        effectsStarted = true;
        beamObject.GetComponent<Renderer>().enabled = true;
    }

    void FixedUpdate()
    {
        if (effectsStarted)
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed step, so the curve is sampled at
            // physics-time seconds.
            beamTimer += Time.deltaTime;
            float size = beamCurve.Evaluate(beamTimer);
            Vector3 newSize = beamObject.transform.localScale;
            newSize.x = size * beamWidth;
            beamObject.transform.localScale = newSize;
            Color beamColor = Color.white;
            beamColor.a = size;
            beamObject.GetComponent<Renderer>().material.color = beamColor;
            // The beam ends only when the curve value reaches 0 or below.
            if (size <= 0f)
            {
                beamObject.active = false;
                effectsStarted = false;
            }
        }
    }

	void Update ()
    {
		
	}
}
