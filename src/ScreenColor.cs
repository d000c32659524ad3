/*
 * Registers itself as Globals.screenColor and drives a full-screen fade renderer, the camera's
 * first child, during flashes that ScreenFlash starts. While a flash runs, the color blends from
 * the flash color toward the base color as the timer runs down. The renderer is shown only while
 * the blended alpha is above 0.
 */
using UnityEngine;

public class ScreenColor : MonoBehaviour
{
    public Color baseScreenColor1;
    public Color baseScreenColor2;
    Color baseColor;
    public bool startAsActive = true;
    public Texture whiteTexture;
    ScreenFlash currentFlash;
    float flashTimer;
    Renderer fadeRenderer;

    void Awake()
    {
        // Registered in Awake, so the reference exists before other objects' Start methods call
        // StartFlash.
        Globals.screenColor = this;
    }

    // Use this for initialization
    void Start()
    {
        baseColor = baseScreenColor1;
        fadeRenderer = Globals.Camera.transform.GetChild(0).GetComponent<Renderer>();
        fadeRenderer.enabled = false;
    }

    public void EnableBaseColor2()
    {
        // Changes the base color that later flashes fade toward.
        baseColor = baseScreenColor2;
    }

    public void StartFlash(ScreenFlash flash)
    {
        currentFlash = flash;
        flashTimer = flash.flashTime;
    }

    void Update()
    {
        if (flashTimer > 0)
        {
            flashTimer -= Time.deltaTime;
            Color targetColor = baseColor;
            float blend = 0f;
            // Without a flash, the blend stays 0 and the screen shows the base color.
            if (currentFlash)
            {
                targetColor = currentFlash.flashColor;
                // Example: flashTime 0.5 with 0.25 left gives a blend of 0.5.
                blend = Mathf.InverseLerp(0f, currentFlash.flashTime, flashTimer);
            }
            Color blendedColor = Color.Lerp(baseColor, targetColor, blend);

            fadeRenderer.material.color = blendedColor;
            if (blendedColor.a <= 0 && fadeRenderer.enabled)
            {
                fadeRenderer.enabled = false;
            }
            else if (blendedColor.a > 0 && fadeRenderer.enabled == false)
            {
                fadeRenderer.enabled = true;
            }
        }
        else
        {
            if (fadeRenderer.enabled == true)
            {
                fadeRenderer.enabled = false;
            }
        }
    }
}
