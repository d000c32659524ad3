/*
 * Holds a single alpha value, which ColorSphere writes to fade its flash while opening.
 */
using UnityEngine;

public class ColorSystemBlock : MonoBehaviour
{
    public float alpha;
}
