/*
 * Drives a jumper on the music beat. Each beat from the BeatListener plays the animation clip
 * forward or backward, alternating through sign. While the clip plays, FixedUpdate maps its
 * progress to which cylinder is drawn and which killer sits on the Killer layer. It also stretches
 * the fly killer while neither cylinder shows. OnReset freezes the clip at one end, chosen by
 * comparing the active music layer with this listener's beat layer.
 */
using UnityEngine;

public class JumperGFX : MonoBehaviour
{
    public bool upfirst;
    public float speed = 2;
    public Animation animation;
    public Renderer cylinderUp;
    public Renderer cylinderDown;
    public Killer killerUp;
    public Killer killerDown;

    float animationSpeed;
    float sign = +1;

    public bool debug;
    Vector3 flyKillerStartScale;

    AnimationState animationState;

    public GameObject flyKiller;
    public GameObject flyTargetUpMovement;
    public GameObject flyTargetDownMovement;
    Transform flyKillerTransform;

    int startLayer;
    int killerLayer;

    // Use this for initialization
    void Start()
    {
        animationState = animation[animation.clip.name];
        // This is the clip speed times the speed factor. Jump multiplies it by sign, so a negative
        // result plays the clip backward.
        animationSpeed = animationState.speed*speed;
        startLayer = LayerMask.NameToLayer("Default");
        killerLayer = LayerMask.NameToLayer("Killer");
        
        cylinderDown.enabled = false;
        flyKillerTransform = flyKiller.transform;

        if (killerDown)
        {
            killerDown.SetKillerEnabled(false);
        }
        if (killerUp)
        {
            killerUp.SetKillerEnabled(false);
        }

        BeatListener beatlistener = GetComponent<BeatListener>();
		if (beatlistener)
		{
			beatlistener.onBeat += new BeatListener.OnBeat(OnBeat);
			beatlistener.onReset += new BeatListener.OnReset(OnReset);
		}


        flyKillerStartScale = flyKiller.transform.localScale;
    }

    void OnReset()
    {

        // Below this jumper's beat layer, the clip is frozen at time 0 and the next jump plays
        // forward. Otherwise it is frozen 0.05 short of the end and the next jump plays backward.
        if (Globals.beatMaster.GetActiveMusicLayer().GetComponent<AudioSyncLayer>().beatLayer < GetComponent<BeatListener>().beatLayer)
        {
            animationState.time = 0;
            animationState.speed = 0;
            animation.Play();
            sign = 1;
        }
        else
        {
            animationState.time = animationState.length-0.05f;
            animationState.speed = 0; animation.Play();
            sign = -1;
        }
    }

    float testTimer;
    void OnBeat()
    {
        Jump();
    }

    void Jump()
    {
        animationState.speed = animationSpeed * sign;

        if (sign > 0)
        {
            // The clip starts 0.05 seconds in from the end it leaves.
            animationState.time = 0.05f;
        }
        else
        {
            animationState.time = animationState.length - 0.05f;
        }
        animation.Play();
        sign = -sign;
    }

    
    
    void UpdateJump()
    {
        float frac;
        // Jump has already flipped sign, so a negative sign means the clip plays forward.
        if (sign < 0)
        {
            // frac is progress in the direction of travel. For a 1-second clip played backward at
            // time 0.2, frac is 0.8.
            frac = animationState.time / animationState.length;
        }
        else
        {
            frac = 1-(animationState.time / animationState.length);
        }
        
        Renderer upRender = cylinderUp;
        Renderer downRender = cylinderDown;
        Killer upKiller = killerUp;
        Killer downKiller = killerDown;

        if (debug)
        {
            Debug.Log("frac : " + frac);
        }
        // flip variables if the cylinders are jumping from down to up
        if (sign < 0)
        {
            upRender = cylinderDown;
            downRender = cylinderUp;
            upKiller = killerDown;
            downKiller = killerUp;
        }
            

        // Between 0.25 and 0.75 of the travel, both cylinders are hidden and both killers are on
        // the Default layer. At frac 0.5, for example, nothing is drawn and nothing kills.
        if (frac > 0.25f)
        {
            upRender.enabled = false;
            if (upKiller)
            {
                upKiller.gameObject.layer = startLayer;
            }
        }
        else
        {
            upRender.enabled = true;
            if (upKiller)
            {
                upKiller.gameObject.layer = killerLayer;
            }
        }

        if (frac > 0.75f)
        {
            downRender.enabled = true;
            if (downKiller)
            {
                downKiller.gameObject.layer = killerLayer;
            }
        }
        else
        {
            downRender.enabled = false;
            if (downKiller)
            {
                downKiller.gameObject.layer = startLayer;
            }
        }

        // The fly killer is stretched to three times its start height only while both cylinders
        // are hidden.
        if (!upRender.enabled && !downRender.enabled)
        {
            flyKillerTransform.localScale = new Vector3(flyKillerStartScale.x,
                flyKillerStartScale.y * 3, flyKillerStartScale.z);
        }
        else
        {
            flyKillerTransform.localScale = flyKillerStartScale;
        }
    }

    void FixedUpdate()
    {
		if (animation.isPlaying)
		{
			UpdateJump ();
		}

        // Because Jump has already flipped sign, after a forward jump the sign is negative and the
        // fly killer follows flyTargetUpMovement.
        if (sign > 0)
        {
            flyKillerTransform.position = flyTargetDownMovement.transform.position;
        }
        else
        {
            flyKillerTransform.position = flyTargetUpMovement.transform.position;
        }
    }
}
