/*
 * Blends a low-pass cutoff, a high-pass cutoff and a volume scale by the player's distance from
 * this object's centre, measured in the x-y plane only. The distance is divided by the world
 * radius and clamped to 0–1. Each enabled effect maps that value through its curve, or directly
 * for volume. Values are written every frame while the player is inside, plus one last frame after
 * leaving, so the edge values are set.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class AudioBlendSphere : MonoBehaviour {

    public bool setLowPassFilter;
    public AudioLowPassFilter lowPassFilter;
    public float freqEdgeLowPass = 22050;
    public float freqCenterLowPass = 10;
    public AnimationCurve lowPassBlendCurve01;

    public bool setHighPassFilter;
    public AudioHighPassFilter highPassFilter;
    public float freqEdgeHighPass = 10;
    public float freqCenterHighPass = 22050;
    public AnimationCurve highpassBlendCurve01;

    public bool setVolume;
    public float volumeScaleEdge;
    public float volumeScaleCenter = 1;
    public AudioSource audioSource;

    float radius = -1;
    float volumeUnmodified = -1;
    bool wasInside = false;

	// Use this for initialization
	void Start () {
        // The world radius uses only the x scale, so a non-uniform scale still gives a circle.
        radius = transform.lossyScale.x * GetComponent<SphereCollider>().radius;
        if (radius <= 0)
        {
            Debug.LogError("AudioBlendSphere Radius cannot be 0 or lower");
        }
        if (setVolume)
        {

            // Cached once so the scale below multiplies the original volume instead of compounding
            // every frame.
            volumeUnmodified = audioSource.volume;
        }
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 playerPos = Globals.player.transform.position;
        Vector3 myPos = this.transform.position;
        float diffX = myPos.x - playerPos.x;
        float diffY = myPos.y - playerPos.y;
        float distance = Mathf.Sqrt(diffX * diffX + diffY * diffY);

        bool isInside = distance < radius;

        if (isInside || wasInside)
        {
            // Example: with radius 4 and distance 1 this is 0.25, and with volumeScaleCenter 1 and
            // volumeScaleEdge 0 the volume scale becomes 0.75.
            float blendAxis = Mathf.Clamp01(distance / radius);

            if (setLowPassFilter)
            {
                float lowPassBlend = lowPassBlendCurve01.Evaluate(blendAxis);
                // Mathf.Lerp clamps its t, so curve values outside 0–1 stay between the centre and
                // edge frequencies.
                float lowpassfreq = Mathf.Lerp(freqCenterLowPass, freqEdgeLowPass, lowPassBlend);

                lowPassFilter.cutoffFrequency = lowpassfreq;
            }
            if (setHighPassFilter)
            {
                float highpassBlend = highpassBlendCurve01.Evaluate(blendAxis);
                float highpassfreq = Mathf.Lerp(freqCenterHighPass, freqEdgeHighPass, highpassBlend);


                highPassFilter.cutoffFrequency = highpassfreq;

            }
            if (setVolume)
            {
                float volumeScale = Mathf.Lerp(volumeScaleCenter, volumeScaleEdge, blendAxis);

                audioSource.volume = volumeUnmodified * volumeScale;
            }
            // On the frame the player leaves, isInside is false and blendAxis clamps to 1. The
            // edge values are applied once, then this flag turns false.
            wasInside = isInside;
        }
    }
}
