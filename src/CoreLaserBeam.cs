/*
 * Flashes a beam: Shoot aims and places it next to a core and resets the timer, and Update drives
 * its width along the curve.
 */
using UnityEngine;

public class CoreLaserBeam : MonoBehaviour
{
    public AnimationCurve beamAnimationCurve;
    public Transform coreCenterPos;
    public float coreWidth = 4.5f;

    /// <summary>
    /// Starts at 1, so before the first Shoot the curve is sampled from 1 onward.
    /// </summary>
    float timer = 1;
     Vector3 startScale;
	// Use this for initialization
	void Start ()
    {
        startScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update ()
    {

        timer += Time.deltaTime*2;

        float t = beamAnimationCurve.Evaluate(timer); 

        Vector3 scale = startScale;
        scale.x = t * startScale.x;

        transform.localScale = scale;
	}

    public void Shoot(Vector3 dir)
    {
        Vector3 rot = new Vector3(0, 0, 0);

        if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
        {
            rot = new Vector3(0, 0, 90);
        }


        transform.rotation = Quaternion.Euler(rot);

        // Offset is half the beam's length plus half the core width plus 1.15. For example, y
        // scale 10 and width 4.5 give 8.4 units along dir.
        Vector3 pos = coreCenterPos.position + dir * (startScale.y*0.5f + coreWidth * 0.5f + 1.15f);
        pos.z = 1;

        transform.position = pos;
        timer = 0;
    }
}
