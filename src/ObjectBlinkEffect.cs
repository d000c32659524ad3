/*
 * Flashes the renderer's material to blinkColor on each beat or Blink call, then fades it back to
 * its starting color over enableBlinkTime.
 */
using UnityEngine;

public class ObjectBlinkEffect : MonoBehaviour
{
    Color startColor;
    float enableBlinkTimer = 0f;
    public float enableBlinkTime = 0.4f;
    public Color blinkColor = Color.white;

    // Use this for initialization
    void Start()
    {
        startColor = GetComponent<Renderer>().material.color;
        var beatListener = GetComponent<BeatListener>();
        if (beatListener)
        {
            beatListener.onBeat += OnBeat;
        }
    }

    void OnBeat()
    {
        Blink();
    }

    public void Blink()
    {
        enableBlinkTimer = enableBlinkTime;
    }

    // Update is called once per frame
    void Update()
    {
        enableBlinkTimer -= Time.deltaTime;
        // The bounds are reversed: a full timer gives 0 (blink color) and 0 or less gives 1 (start
        // color). With 0.2 left of 0.4, the result is 0.5.
        float blend = Mathf.InverseLerp(enableBlinkTime, 0f, enableBlinkTimer);
        GetComponent<Renderer>().material.color = Color.Lerp(blinkColor, startColor, blend);
    }
}
