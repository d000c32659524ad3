/*
 * Reacts to laser hits by calling the switchHit subscribers and flashing the block and its child
 * renderers white. The colour then fades back to the start colour over one second.
 */
using UnityEngine;

public class SwitchBlock : MonoBehaviour, IWeaponLaserReceiver {

    public delegate void SwitchEvent();


    Color startColor;
    Color onColor;

    public SwitchEvent switchHit;

    float triggerTimer;
    public void LaserHit(Weapon laser)
    {
        if(switchHit != null)
        {
            // Subscribers are notified before the colour flash starts.
            switchHit();
        }

        TurnOn();
    }

    // Use this for initialization
    void Start ()
    {
        startColor = GetComponent<Renderer>().material.color;
        onColor = Color.white;
	}

    void SetColor(Color c)
    {
        GetComponent<Renderer>().material.color = c;

        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach(Renderer r in rends)
        {
            r.material.color = c;
        }
    }

    void TurnOn()
    {
        SetColor(onColor);
        triggerTimer = 1;
    }

    void UpdateColor()
    {
        // triggerTimer stops at 0, so the colour settles on startColor. For example, 0.5 seconds
        // after a hit the colour is halfway between white and startColor.
        triggerTimer = Mathf.Max(0, triggerTimer - Time.deltaTime);
        SetColor(Color.Lerp(onColor, startColor, 1 - triggerTimer));
    }

    // Update is called once per frame
    void Update ()
    {
        UpdateColor();
    }
}
