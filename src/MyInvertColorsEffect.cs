/*
 * Full-screen effect that sets the material's blend factor and colour scale each frame. Update
 * eases the blend factor toward 1 or 0 to follow mirror mode.
 */
using UnityEngine;

public class MyInvertColorsEffect : ImageEffectBase
{
    public float isActive;

    public MyInvertColorsEffect()
    {
    }
    private void Awake()
    {
        // Snapping to the target on wake means a scene starts without a fade.
        if (MirrorModeManager.mirrorModeActive)
            isActive = 1f;
        else
            isActive = 0f;
    }
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        this.material.SetFloat("_IsActive", this.isActive);
        // FadeAndQuit.fadeValue of 0.25, for example, gives a colour scale of 0.75.
        this.material.SetFloat("_ColorScale", 1f - FadeAndQuit.fadeValue);
        Graphics.Blit(source, destination, this.material);
    }
    private void Update()
    {
        // At 60 fps the step is about 0.1 per frame, so roughly 65% of the gap closes in ten
        // frames.
        if (MirrorModeManager.mirrorModeActive)
            isActive = Mathf.Lerp(isActive, 1f, Time.deltaTime * 6f);
        else
            isActive = Mathf.Lerp(isActive, 0f, Time.deltaTime * 6f);
    }
}
