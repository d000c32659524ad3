/*
 * Plays an end-of-demo sequence. When the referenced ColorSphere raises its expanding event, the
 * sign shows its child renderers and takes the player as a child. From then on, Update grows the
 * sign along a curve and quits the application after ten seconds.
 */
using UnityEngine;

public class EndOfDemoSign : MonoBehaviour {
    public ColorSphere colorSphere;
    public AnimationCurve zoomAnimationCurve;
    public Vector3 targetScale;

    Vector3 startScale;

    bool isActive;
    float timer;

    bool characterMorphed;

	// Use this for initialization
	void Start () {
        colorSphere.colorSphereExpanding += OnColorSphereExpand;
        startScale = transform.localScale;
	}

    void OnColorSphereExpand()
    {
        isActive = true;

        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rends)
        {
            r.enabled = true;
        }
        Globals.player.transform.parent = transform;
    }

    // Update is called once per frame
    void Update () {
        if (!isActive)
            return;

        // Runs on the second active frame, because timer is still zero on the first. It sets the
        // player to idle and stops its shape state changes once.
        if(!characterMorphed && timer > 0)
        {
            characterMorphed = true;
            Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetVisualState(VisualPlayer.VisualState.idle);
            Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().DeactiveStateChanges();
        }

        timer += Time.deltaTime;

        // Scaling only happens between 0.33 and 0.66 seconds. At timer 0.5 the curve input is
        // about 0.52, and outside that window it clamps to 0 or 1.
        float frac = Mathf.InverseLerp(0.33f,0.66f, timer);
        frac = zoomAnimationCurve.Evaluate(frac);

        transform.localScale = Vector3.Lerp(startScale,targetScale,frac);

        if(timer > 10)
        {
            Application.Quit();
        }
	}
}
