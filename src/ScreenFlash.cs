/*
 * Asks the registered ScreenColor to play this component's color for flashTime seconds, and does
 * nothing if none is registered.
 */
using UnityEngine;

public class ScreenFlash : MonoBehaviour
{
    public Color flashColor;
    public float flashTime;

    public void StartFlash()
    {
        if (Globals.screenColor)
        {
            Globals.screenColor.StartFlash(this);
        }
    }
}
