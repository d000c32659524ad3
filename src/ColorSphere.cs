/*
 * Runs a color sphere as a per-frame state machine. Outside calls move it along: StartCharge, then
 * StartExpand, or StartOpen, which leads to a short wait, then opening, then the active state (or
 * expansion when autoExpand is set). Each state writes currentRadius, which other code reads
 * through GetCurrentRadius, and drives the gate Animation and its two materials when one is
 * assigned. The sphere adds itself to Globals.colorChangeSystem once its beat layer is current,
 * and removes itself when expansion ends. The three events tell listeners when charging, expanding
 * and opening begin.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSphere : MonoBehaviour
{
    /// <summary>
    /// Events are raised with no arguments: colorSphereCharging from StartCharge,
    /// colorSphereExpanding from StartExpand, and colorSphereOpened when the wait-to-open delay
    /// ends.
    /// </summary>
    public delegate void ColorSphereEvent();
    public event ColorSphereEvent colorSphereOpened;
    public event ColorSphereEvent colorSphereExpanding;
    public event ColorSphereEvent colorSphereCharging;

    /// <summary>
    /// A value of -1 makes UpdateStatus register the sphere on any beat layer; any other value must
    /// equal Globals.beatMaster's current layer.
    /// </summary>
    public int beatLayer = 0;
    public GameObject halfCircle;
    /// <summary>
    /// Full radius reached after opening without a gate animation; it is also the radius that
    /// charging starts from.
    /// </summary>
    public float radius = 3.0f;
    public AnimationCurve openCurve;
    public AnimationCurve pulseCurve;
    public AnimationCurve distortCurve;
    public AnimationCurve expandCurve;
    public Animation GateAnmation;
    public Renderer GateRendererUp;
    public Renderer GateRendererDown;
    public Material GateBackgroundColor;
    public Material GatePlaygroundColor;
    public GameObject sphereFlash;
    public List<GameObject> keyHoles = new List<GameObject>();
    /// <summary>
    /// When set, StartCharge only parks the state at none, and OpenState goes straight into
    /// expansion instead of the active state.
    /// </summary>
    public bool autoExpand = false;
    public bool menuColorSphere = false;
    /// <summary>
    /// Local x scale of the gate animation, captured in Start; the charge and open scaling are
    /// multiples of it.
    /// </summary>
    float GateSphereStartRadius;
    /// <summary>
    /// When set, StartOpen shows the gate renderers at once and OpenState leaves the gate scale
    /// untouched.
    /// </summary>
    public bool skipScale = false;
    /// <summary>
    /// Seconds spent in the current state; Update adds deltaTime after each state step, and state
    /// entries reset it, sometimes to a negative value to add a delay.
    /// </summary>
    float timer = 0.0f;
    /// <summary>
    /// Rises by 0.4 per second during charge and is clamped at 1.
    /// </summary>
    float chargeScale = 0.0f;
    /// <summary>
    /// Held at 0 while a gate animation stands in for the sphere, and set to 1000 once expansion
    /// ends.
    /// </summary>
    float currentRadius = 0.0f;
    /// <summary>
    /// Last radius computed while charging; the expand curve adds to it.
    /// </summary>
    float startExpandRadius = 0.0f;
    /// <summary>
    /// Set once the sphere is registered with the color change system, so registration happens only
    /// once.
    /// </summary>
    bool isActive = false;
    /// <summary>
    /// Once set, Update skips every state step.
    /// </summary>
    bool hasFinished = false;
    Color playgroundColor;
    Vector3 startPos;
    Vector3 startScale;
    Renderer[] gateAnimRenderes;
    MyCharacterController player;
    AnimationState gateAnimLeft;
    AnimationState gateAnimRight;
    Renderer halfCirlceRenderer;
    enum ColorSphereState
    {
        none,
        idleState,
        charge,
        expand,
        waitToOpenState,
        activeState,
        openState
    }
    ColorSphereState myState = ColorSphereState.idleState;

    //Shared data between states
    float expandCurveTotalTime = 0f;
    /// <summary>
    /// Both totals are the time of each curve's last key, read in Start, so each curve needs at
    /// least one key.
    /// </summary>
    float openCurveTotalTime = 0f;
    float chargeStartRadius = 0.0f;
    Vector3 spherePosAtCharge;
    /// <summary>
    /// Sum of the key x offsets from the sphere. Keys at x 2 and -1 with the sphere at x 0 give 1,
    /// which picks the right gate clip.
    /// </summary>
    float xDiff;

    /// <summary>
    /// Increased by HitPulse; in the active state it decays by 1.7 per second and never drops below
    /// 0.
    /// </summary>
    float hitPulse = 0;

    /// <summary>
    /// Static, so every ColorSphere shares it; it is true from StartCharge until StartExpand.
    /// </summary>
    public static bool public_isInChargeState = false;

    void Start()
    {
        myState = ColorSphereState.idleState;
        expandCurveTotalTime = expandCurve.keys[expandCurve.keys.Length - 1].time;
        openCurveTotalTime = openCurve.keys[openCurve.keys.Length - 1].time;

        // Globals.player must be set before this Start runs.
        player = Globals.player.GetComponent<MyCharacterController>();

        // Child ColorChange components are gathered once and handed out through GetColorChanges.
        foreach (var colorChange in this.GetComponentsInChildren<ColorChange>())
        {
            colorChanges.Add(colorChange);
        }

        startPos = transform.position;

        if (GateAnmation)
        {
            // The two gate materials get opposite unmasked colors: the top uses the playground
            // color and the bottom uses the background color.
            GateRendererUp.material.SetColor("_UnmaskedColor", GatePlaygroundColor.color);
            GateRendererUp.material.SetColor("_ColorUp", GateBackgroundColor.color);
            GateRendererUp.material.SetColor("_ColorDown", GatePlaygroundColor.color);

            GateRendererDown.material.SetColor("_UnmaskedColor", GateBackgroundColor.color);
            GateRendererDown.material.SetColor("_ColorUp", GateBackgroundColor.color);
            GateRendererDown.material.SetColor("_ColorDown", GatePlaygroundColor.color);

            GateRendererUp.material.SetFloat("_PosY", transform.position.y);
            GateRendererDown.material.SetFloat("_PosY", transform.position.y);

            // Gate renderers start hidden; OpenState, or StartOpen with skipScale, shows them.
            gateAnimRenderes = GateAnmation.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < gateAnimRenderes.Length; i++)
            {
                gateAnimRenderes[i].enabled = false;
            }
            GateSphereStartRadius = GateAnmation.transform.localScale.x;
            // gateAnimLeft is the state of the Animation's default clip, and gateAnimRight is the
            // state looked up by the name gateRight.
            gateAnimLeft = GateAnmation[GateAnmation.clip.name];
            gateAnimRight = GateAnmation["gateRight"];
        }
    }

    public void SetCurrentRadius(float r)
    {
        currentRadius = r;
    }

    public float GetCurrentRadius()
    {
        return currentRadius;
    }

    public void StartCharge()
    {
        // With autoExpand, charging is skipped entirely: no event is raised and the state is none
        // until StartExpand runs.
        if (autoExpand)
        {
            myState = ColorSphereState.none;
            return;
        }
        if (colorSphereCharging != null)
        {
            colorSphereCharging();
        }
        myState = ColorSphereState.charge;
        public_isInChargeState = true;
        // Charging starts from the full radius and the current position, and ChargeState
        // interpolates from both.
        chargeStartRadius = radius;
        spherePosAtCharge = transform.position;
        timer = 0;
        GateRendererUp.material.SetFloat("_UseMasking", 1f);

        // The player's color flips: red above 0.9 becomes black, anything else becomes white. For
        // example, (1,1,1) turns black.
        Color playerColor = player.visualPlayer.GetColor();
        Color newColor = Color.white;
        if (playerColor.r > 0.9f)
        {
            newColor = Color.black;
        }
        player.visualPlayer.SetColor(newColor, 1f);
        // A player radius of 0 hides the player cutout on both gate materials until OpenState sets
        // it again.
        GateRendererDown.material.SetFloat("_PlayerRadius", 0f);
        GateRendererUp.material.SetFloat("_PlayerRadius", 0f);
        if(GateAnmation)
        {
            Vector3 pos = GateAnmation.transform.position;
            pos.z = -7f;
            GateAnmation.transform.position = pos;
        }
    }

    public void StartExpand()
    {
        myState = ColorSphereState.expand;
        public_isInChargeState = false;
        timer = 0;
        if (colorSphereExpanding != null)
        {
            colorSphereExpanding();
        }
        // A timer start of -1 samples the expand curve from -1, so expansion ends one second later
        // than without autoExpand.
        if (autoExpand)
        {
            timer = -1f;
        }
        if (GateAnmation && !autoExpand)
        {
            for (int i = 0; i < gateAnimRenderes.Length; i++)
            {
                gateAnimRenderes[i].enabled = false;
            }
        }
    }

    public void StartOpen(List<GateKey> keys)
    {
        myState = ColorSphereState.waitToOpenState;
        // The timer starts at -0.1 and WaitToOpenState fires once it passes 0.05, about 0.15 s
        // later.
        timer = -0.1f;
        if (skipScale)
        {
            for (int i = 0; i < gateAnimRenderes.Length; i++)
            {
                gateAnimRenderes[i].enabled = true;
            }
        }
        xDiff = 0f;
        // Each key is appended to keysUsed, which WaitToOpenState notifies, and adds its x offset
        // to xDiff.
        for (int i = 0; i < keys.Count; i++)
        {
            keysUsed.Add(keys[i]);
            xDiff += keys[i].transform.position.x - transform.position.x;
        }
    }

    void WaitToOpenState()
    {
        // Runs once per open: it resets the timer, switches to openState, raises
        // colorSphereOpened, plays a gate clip, hides the key holes and notifies each used key.
        if (timer > 0.05f)
        {
            timer = 0f;
            myState = ColorSphereState.openState;
            if (colorSphereOpened != null)
            {
                colorSphereOpened();
            }
            // When the Animation holds more than one clip, a positive xDiff plays gateRight and
            // any other value plays the left clip, both at 0.965 times animationSpeed. A
            // single-clip Animation always plays the left clip from 0.4 s at full animationSpeed.
            if (xDiff > 0)
            {
                if (GateAnmation)
                {
                    if (GateAnmation.GetClipCount() > 1)
                    {
                        gateAnimRight.speed = animationSpeed * 0.965f;
                        GateAnmation.clip = gateAnimRight.clip;
                        GateAnmation.Play();
                    }
                    else
                    {
                        gateAnimLeft.speed = animationSpeed;
                        gateAnimLeft.time = 0.4f;
                        GateAnmation.clip = gateAnimLeft.clip;
                        GateAnmation.Play();
                    }
                }
            }
            else
            {
                if(GateAnmation)
                {
                    if (GateAnmation.GetClipCount() > 1)
                    {
                        gateAnimLeft.speed = animationSpeed * 0.965f;
                        GateAnmation.clip = gateAnimLeft.clip;
                        GateAnmation.Play();
                    }
                    else
                    {
                        gateAnimLeft.speed = animationSpeed;
                        gateAnimLeft.time = 0.4f;
                        GateAnmation.clip = gateAnimLeft.clip;
                        GateAnmation.Play();
                    }
                }
            }
            for (int i = 0; i < keyHoles.Count; i++)
            {
                keyHoles[i].SetActive(false);
            }
            for (int i = 0; i < keysUsed.Count; i++)
            {
                keysUsed[i].ColorSphereOpened();
            }
        }
    }

    void IdleState()
    {

    }

    void OpenState()
    {
        // With a gate animation, the sphere radius stays 0 and the gate scale follows openCurve
        // instead.
        if (GateAnmation)
        {
            currentRadius = 0;
        }
        else
        {
            currentRadius = openCurve.Evaluate(timer) * radius;
        }

        if (GateAnmation)
        {
            // Player cutout: the bottom material gets the flipped color (black when red is above
            // 0.9, else white), the top gets the player's own color, and both get half the
            // player's x scale as the radius.
            Color playerColor = player.visualPlayer.GetColor();
            Color gateColor = playerColor;
            Color gameColor = Color.white;
            if (playerColor.r > 0.9f)
            {
                gameColor = Color.black;
            }
            GateRendererDown.material.SetFloat("_PlayerRadius", Globals.player.transform.localScale.x * 0.5f);
            GateRendererDown.material.SetVector("_PlayerPos", Globals.player.transform.position);
            GateRendererDown.material.SetColor("_PlayerColor", gameColor);
            GateRendererUp.material.SetFloat("_PlayerRadius", Globals.player.transform.localScale.x * 0.5f);
            GateRendererUp.material.SetVector("_PlayerPos", Globals.player.transform.position);
            GateRendererUp.material.SetColor("_PlayerColor", gateColor);
            for (int i = 0; i < gateAnimRenderes.Length; i++)
            {
                gateAnimRenderes[i].enabled = true;
            }
            if (!skipScale)
            {
                Vector3 scale = new Vector3(GateSphereStartRadius, GateSphereStartRadius, GateSphereStartRadius);
                scale *= openCurve.Evaluate(timer);
                if (GateAnmation)
                {
                    GateAnmation.transform.localScale = scale;
                }
            }
        }
        // Keeps the current x with the height of the first key hole, then blends back to startPos
        // over the open curve's length; keyHoles must hold at least one entry.
        Vector3 startPositionFix = transform.position;
        startPositionFix.y = keyHoles[0].transform.position.y;
        transform.position = Vector3.Lerp(startPositionFix, startPos, (timer / openCurveTotalTime));

        if (sphereFlash)
        {
            // Flash alpha falls from 1 to 0 over the open curve's length.
            sphereFlash.GetComponent<ColorSystemBlock>().alpha = 1 - (timer / openCurveTotalTime);
        }

        if (timer >= openCurveTotalTime)
        {
            if (!autoExpand)
            {
                timer = 0f;
                myState = ColorSphereState.activeState;
            }
            else
            {
                StartExpand();
            }
            if (halfCircle)
            {
                halfCircle.SetActive(false);
            }
            // Without a gate animation the radius snaps to full once opening ends.
            if (GateAnmation == null)
            {
                currentRadius = radius;
            }
        }
    }

    void ActiveState()
    {
        float hitPulseFadeTimer = Mathf.InverseLerp(0f,1f,timer*2f);
        hitPulse = Mathf.Max(0,hitPulse-Time.deltaTime*1.7f);
        if (GateAnmation)
        {
            currentRadius = 0;
        }
    }

    public void HitPulse()
    {
        hitPulse++;
    }

    void ChargeState()
    {
        // Starting from 0, chargeScale reaches 1 after 2.5 s.
        chargeScale = Mathf.Min(1f, chargeScale + Time.deltaTime * 0.4f);
        // Example: chargeStartRadius 3, distortCurve 0.4 at timer 1 and chargeScale 0.4 give 3 +
        // 0.4*0.4*1.5 - 1.25 = 1.99.
        float chargeRadius = chargeStartRadius + distortCurve.Evaluate(timer) * chargeScale * 1.5f - timer * 1.25f;
        if (GateAnmation == null)
        {
            currentRadius = chargeRadius;
        }
        startExpandRadius = chargeRadius;
        if (GateAnmation)
        {
            // The gate scales by the same ratio the radius shrank; in the example above that is
            // 1.99/3 of its starting scale.
            float scale = GateSphereStartRadius * (chargeRadius / chargeStartRadius);
            Vector3 newScale = GateAnmation.transform.localScale;
            newScale.x = scale;
            newScale.y = scale;
            newScale.z = scale;
            GateAnmation.transform.localScale = newScale;
        }
        // The player is given an upward velocity of 2 on every charge frame.
        player.SetVelocity(new Vector2(0f, 2f));
        // The sphere reaches the player once chargeScale hits 0.25, about 0.625 s after charging
        // starts from 0.
        float lerpValue = Mathf.InverseLerp(0f, 0.25f, chargeScale);
        transform.position = Vector3.Lerp(spherePosAtCharge,Globals.player.transform.position, lerpValue);
        if (GateAnmation)
        {
            // The gate's height follows the sphere.
            Vector3 animPos = GateAnmation.transform.position;
            animPos.y = transform.position.y;
            GateAnmation.transform.position = animPos;
        }
    }

    float expandTimer = 0;
    void ExpandState()
    {
        if(hasFinished)
        {
            return;
        }
        // The radius grows from where charging left it by the expand curve's value.
        currentRadius = startExpandRadius + expandCurve.Evaluate(timer);

        // At the curve's end the radius becomes 1000 and the sphere is removed from the color
        // change system; without autoExpand it finishes right away.
        if (timer >= expandCurveTotalTime)
        {
            if (!autoExpand)
            {
                hasFinished = true;
            }
            currentRadius = 1000;
            Globals.colorChangeSystem.RemoveActiveColorSphere(this);
        }

        // Requires GateAnmation whenever autoExpand is set. When the clip ends, the lower gate is
        // reparented out of the sphere and pushed back to z 10; the sphere finishes once its
        // expand curve has ended too.
        if(autoExpand && !GateAnmation.isPlaying)
        {
            Vector3 gatePos = GateRendererDown.transform.position;
            gatePos.z = 10;
            GateRendererDown.transform.parent = this.transform.parent;
            GateRendererDown.transform.position = gatePos;
            hasFinished = timer >= expandCurveTotalTime;
        }
    }

    List<ColorChange> colorChanges = new List<ColorChange>();

    public List<ColorChange> GetColorChanges()
    {
        return colorChanges;
    }

    public bool fadeOutPlaygroundColor = true;
    /// <summary>
    /// Playback speed for the gate clips; ColorSphereBossEffect reads it too.
    /// </summary>
    public float animationSpeed = 1.75f;
    public float trailAlphaScale = 1;
    List<GateKey> keysUsed = new List<GateKey>();
    void UpdateStatus()
    {
        if (!isActive && (beatLayer == -1 || Globals.beatMaster.GetCurrentBeatLayer() == beatLayer))
        {
            Globals.colorChangeSystem.AddActiveColorSphere(this);
            isActive = true;
        }
    }
    bool firstUpdate = true;
    Vector3 prevpos;
    /// <summary>
    /// Each frame runs the current state, then the registration check, then advances the timer, so
    /// a state step sees the timer before this frame's delta is added.
    /// </summary>
    void Update()
    {
        // The shared half-circle material, if any, gets the sphere position only when the sphere has
        // moved, which saves a material write each frame.
        if (halfCircle && (firstUpdate || transform.position != prevpos))
        {
            halfCirlceRenderer = halfCircle.GetComponent<Renderer>();
            // The circle position is placed 0.005 above the sphere.
            halfCirlceRenderer.sharedMaterial.SetVector("_CirclePos", transform.position + Vector3.up * 0.005f);
            firstUpdate = false;
        }
        // After finishing, only the half-circle update above still runs.
        if (hasFinished)
        {
            return;
        }
        switch (myState)
        {
            case ColorSphereState.none:
                break;
            case ColorSphereState.idleState:
                IdleState();
                break;
            case ColorSphereState.charge:
                ChargeState();
                break;
            case ColorSphereState.activeState:
                ActiveState();
                break;
            case ColorSphereState.expand:
                ExpandState();
                break;
            case ColorSphereState.openState:
                OpenState();
                break;
            case ColorSphereState.waitToOpenState:
                WaitToOpenState();
                break;
            default:
                break;
        }
        UpdateStatus();
        timer += Time.deltaTime;
        prevpos = transform.position;
    }
}
