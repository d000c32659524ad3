/*
 * Moves the object with the camera by a fraction on each axis: a fraction of 1 pins it to its
 * start position, and 0 keeps its starting offset to the camera.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
#pragma warning disable 0618
    public float followCamFractionX = 1f;
    public float followCamFractionY = 1f;

    Vector3 startPos;
    Vector3 startDiffToCam;

    void Start ()
    {
        startPos = transform.position;
        startDiffToCam = startPos - Globals.Camera.transform.position;
    }

    void Update()
    {
        Vector3 targetPos = Globals.Camera.transform.position + startDiffToCam;
        Vector3 pos = startPos;
        // Example: fraction 0.5, start x 10 and target x 20 give 15.
        pos.x = startPos.x * followCamFractionX + targetPos.x * (1f - followCamFractionX);
        pos.y = startPos.y * followCamFractionY + targetPos.y * (1f - followCamFractionY);
        transform.position = pos;
    }
}
