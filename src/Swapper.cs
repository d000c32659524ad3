/*
 * Pairs of swappers. Touching the enabled swapper of a pair starts a timed swap, and after
 * swapTime seconds it disables itself and enables its partner. A swapper whose secondSwapper is
 * assigned marks the partner as secondary in Start, and the partner disables itself on its first
 * Update. Enabled means a solid collider on the "Swapper" layer at full opacity; disabled means a
 * trigger on the "Player" layer faded to 0.2 opacity. On respawn, a swapper with secondSwapper
 * assigned re-enables and one without it disables.
 */
using UnityEngine;

public class Swapper : MonoBehaviour {

    public float swapTime = 1.8f;
    bool swapDelayActive = true;
    public GameObject secondSwapper;
    public Animation animationObject;
    public Renderer activeBlock;
    public AudioSource swapAudio;

    float timer;
    bool swapActivated;
    private GameObject otherSwapper;
    private Swapper otherSwapper_swapperComponent;
    private AnimationState otherSwapper_animationState;

    bool firstFrameDisable;
    private AnimationState animationState;
    private LineRenderer swapLine;
    private Material materialInstance;

    private MyCharacterController player;
    private Vector3 playerScale;
    private Collider2D myCollider2D;
    private int playerLayer;
    private int playerOnlyLayer;
    private Transform myTransform;

    private float fadeIn;

    void Start()
    {      
        playerLayer = LayerMask.NameToLayer("Player");
        playerOnlyLayer = LayerMask.NameToLayer("Swapper");

        if (secondSwapper)
        {
            secondSwapper.GetComponent<Swapper>().SetToSecondarySwapper(gameObject);
            otherSwapper = secondSwapper;
            otherSwapper_swapperComponent = otherSwapper.GetComponent<Swapper>();

            // Caches the partner's animation state for its default clip, so this swapper can drive
            // the partner's animation time during a swap.
            otherSwapper_animationState = otherSwapper_swapperComponent.animationObject[otherSwapper_swapperComponent.animationObject.clip.name];
        }

        myTransform = transform;

        myCollider2D = GetComponent<Collider2D>();
       
        player = Globals.player.GetComponent<MyCharacterController>();
        playerScale = player.transform.localScale;

        Renderer rend = animationObject.GetComponentInChildren<Renderer>();
        // A private copy of the material is shared by every renderer under animationObject. Colour
        // and opacity changes then affect only this swapper, and the copy is registered with the
        // colour change system.
        materialInstance = new Material(rend.sharedMaterial);
        Globals.colorChangeSystem.AddDeathUpdateMaterial(materialInstance);
        foreach (Renderer r in animationObject.GetComponentsInChildren<Renderer>())
        {
            r.sharedMaterial = materialInstance;
        }

        timer = swapTime;

        if (animationObject)
        {
            animationState = animationObject[animationObject.clip.name];
            // Speed 0 stops the animation from playing on its own, so its time is set by hand.
            animationState.speed = 0;
        }

        player.Respawned += OnPlayerRespawned;
    }

    void OnPlayerRespawned()
    {        
        if (swapActivated)
        {           
            swapActivated = false;
        }

        if (activeBlock)
        {
            activeBlock.enabled = false;
        }                          

        if (secondSwapper == null)
        {
            Disable();
        }
        else
        {
            Enable();
        }
    }

    void TestForCollisionKill()
    {
        // The player is killed if they stand within 1 unit on both x and y of a swapper that is
        // turning solid.
        float playerXDiff = Mathf.Abs(transform.position.x - Globals.player.transform.position.x);
        float playerYDiff = Mathf.Abs(transform.position.y - Globals.player.transform.position.y);
        if (playerXDiff < 1 && playerYDiff < 1)
        {
            player.Kill();
        }
    }

    void Enable()
    {
        TestForCollisionKill();

        myCollider2D.isTrigger = false;
        gameObject.layer = playerOnlyLayer;

        swapActivated = false;

        if (animationObject)
        {
            animationState.time = 0;
        }
        materialInstance.SetFloat("_Opacity", 1);
    }

    /// <summary>
    /// fadeIn is reset so that Update ramps opacity from 0 to 0.2 over about 0.3 seconds, at 3.3
    /// per second.
    /// </summary>
    void Disable()
    {
        myCollider2D.isTrigger = true;
        gameObject.layer = playerLayer;
        fadeIn = 0;
        if (animationObject)
        {
            materialInstance.SetFloat("_Opacity", 0.2f);
        }

        if (animationObject)
        {
            animationState.time = 1;
        }
    }

    /// <summary>
    /// Called from the other swapper's Start. Disabling waits until this swapper's first
    /// UpdateSwap.
    /// </summary>
    public void SetToSecondarySwapper(GameObject primarySwapper)
    {
        firstFrameDisable = true;
     
        otherSwapper = primarySwapper;
        otherSwapper_swapperComponent = otherSwapper.GetComponent<Swapper>();

        otherSwapper_animationState = otherSwapper_swapperComponent.animationObject[otherSwapper_swapperComponent.animationObject.clip.name];
    }

	// Update is called once per frame
	void Update () {
        UpdateSwap();      

        if (swapActivated)
        {
            // The colour moves from the block colour toward white as the timer runs down.
            materialInstance.SetColor("_Color",Color.Lerp(Globals.colorChangeSystem.GetCurrentBlockColor(),Color.white,1-timer/swapTime));

            otherSwapper_animationState.speed = 0;
            // With swapTime 1.8, the partner's animation time goes from 1 − 0.385 × 0.8 ≈ 0.69 at
            // the start of the swap to 1 − 0.385 × 1.8 ≈ 0.31 when the timer reaches 0.
            otherSwapper_animationState.time = 1 - 0.385f * (swapTime - (timer / swapTime));
        }
        else
        {
            materialInstance.SetColor("_Color",Globals.colorChangeSystem.GetCurrentBlockColor());

            // A trigger collider means the swapper is disabled, so it fades in toward 0.2 opacity.
            if (myCollider2D.isTrigger)
            {
                fadeIn += Time.deltaTime * 3.3f;
                if (animationObject)
                {
                    materialInstance.SetFloat("_Opacity", 0.2f * Mathf.Min(1, fadeIn));
                }
            }
        }
	}

    public bool IsEnabled()
    {
        return !myCollider2D.isTrigger;
    }

    //being called from another swapper
    public void SwapIn()
    {      
        // Enable resets swapActivated first, so a player already touching this swapper starts the
        // next swap straight away.
        Enable();

        timer = swapTime;
        TestForActivation();
        
    }

    //being called from another swapper
    public void SwapOut()
    {     
        // This swapper is disabled before its partner is enabled. The partner's Enable then
        // kill-tests a player who is still inside it.
        Disable();

        activeBlock.enabled = false;
        swapActivated = false;
        swapDelayActive = true;
        otherSwapper_swapperComponent.SwapIn();
    }

    /// <summary>
    /// The partner's animation is pinned at time 1 with speed 0, then Play is called. Update then
    /// sets its time each frame.
    /// </summary>
    void StartSwap()
    {
        swapActivated = true;
        swapAudio.Play();      

        otherSwapper_animationState.time = 1;
        otherSwapper_animationState.speed = 0;
        otherSwapper_swapperComponent.animationObject.Play();

        timer = swapTime;
    }

    /// <summary>
    /// A swap only starts if this swapper is not already swapping, is solid, the player is alive,
    /// and the player's touched swapper collider is this one.
    /// </summary>
    void TestForActivation()
    {
        //player went into swapper or at least is overlapping the swapper
        if (!swapActivated && !myCollider2D.isTrigger && !player.IsDead() && player.GetSwapperTouched() == myCollider2D)
        {
            StartSwap();
            activeBlock.enabled = true;
        }
    }

    /// <summary>
    /// The secondary's deferred Disable runs here. The countdown uses frame time and ends with
    /// SwapOut at zero, and activation is checked every frame afterwards.
    /// </summary>
    void UpdateSwap()
    {
        if (firstFrameDisable)
        {
            firstFrameDisable = false;

            //disable swapper on first frame
            Disable();
        }

        if (swapActivated)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                timer = 0;
                SwapOut();
            }
        }

        TestForActivation();
    }
}
