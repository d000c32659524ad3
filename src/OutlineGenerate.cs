/*
 * Declares outline fields only; its Awake and Update are empty.
 */
using UnityEngine;

public class OutlineGenerate : MonoBehaviour
{
    GameObject outlineObject;
    const float outlineWidth = 0.45f;

    const bool disableOutlines = true;

    void Awake ()
    {
    }
    
    void Update ()
    {
	}
}
