/*
 * Holds the static mirror-mode flags that other classes read. The component itself does nothing.
 */
using UnityEngine;

public class MirrorModeManager : MonoBehaviour
{
    public static bool mirrorModeActive = false;
    public static bool respawnFromMirror;

    public MirrorModeManager()
    {
    }

    private void Awake()
    {

    }
    private void Update()
    {
    }
}
