/*
 * Each physics step, sets the volume of every AudioSource on this object from the player's
 * position inside the object's box. The position is measured along x, or along y if only
 * yAxisBlend is set, and is passed through volumeCurve. Volumes stop changing while the player is
 * dead and after DisableBlendBox.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioBlendBox : MonoBehaviour {
    public bool xAxisBlend = true;
    public bool yAxisBlend;
    public AnimationCurve volumeCurve;

    AudioSource[] sources;

    bool isActive = true;
    List<int> fsmVariableIndices = new List<int>();

    // Use this for initialization
    void Start () {
        // Collected once, from this GameObject only, so sources added later are not updated.
        sources = this.GetComponents<AudioSource>();
    }
    
    // Update is called once per frame
    void Update () { 
    }

    public void DisableBlendBox()
    {
        isActive = false;
    }

    void FixedUpdate()
    {
        if (isActive && !Globals.player.GetComponent<MyCharacterController>().IsDead())
        {
            // Stays 0 when neither axis flag is set, so every source gets volumeCurve.Evaluate(0).
            float blendAxis = 0;
            if (xAxisBlend)
            {
                float x = Globals.player.transform.position.x;
                // The box is centred on the transform and spans its world scale. Example: at x=10
                // with scale 4 it runs from 8 to 12, and a player at 11 gives 0.75. Outside the
                // span, InverseLerp clamps to 0 or 1.
                float minX = transform.position.x - transform.lossyScale.x * 0.5f;
                float maxX = transform.position.x + transform.lossyScale.x * 0.5f;
                blendAxis = Mathf.InverseLerp(minX, maxX, x);
            }
            else if (yAxisBlend)
            {
                float y = Globals.player.transform.position.y;
                float minY = transform.position.y - transform.lossyScale.y * 0.5f;
                float maxY = transform.position.y + transform.lossyScale.y * 0.5f;
                blendAxis = Mathf.InverseLerp(minY, maxY, y);
            }

            for (int i = 0; i < sources.Length; i++)
            {
                AudioSource audio = sources[i];
                audio.volume = volumeCurve.Evaluate(blendAxis);
            }
        }
    }
}
