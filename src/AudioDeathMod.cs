/*
 * Base for death-time audio effects; each instance registers itself with Globals.death in Start
 * and supplies four hooks.
 */
using UnityEngine;

public abstract class AudioDeathMod : MonoBehaviour
{
    public abstract void StartDeathMod();
    public abstract void UpdateDeathMod(float fraction);
    public abstract void EndDeathMod();
    public abstract void EndDeathModFinished();

    public void Start()
    {
        Globals.death.AddDeathMod(this);
    }
}
