/*
 * Toggles a block between solid and passable on each beat from its BeatListener; while off, its
 * renderer is hidden and its collider is a trigger. An optional killer object is shown and armed
 * only while the block is off. Turning on can kill a player standing in the block's footprint.
 * Unless a killer object is set, it also fades from blinkColor to the global block color. Reset,
 * respawn and an optional stop beat restore or freeze this state.
 */
using UnityEngine;

public class BeatBlock : MonoBehaviour {
    public bool startEnabled = true;
	public bool collisionKillEnabled = true;
	public bool resetOnDeath;
	private const float enableBlinkTime = 0.2f;
	public float killDist = 1f;
	public GameObject outlinePrefab;
	public bool tempDontUseGlobalColor;
	/// <summary>
	/// isEnabled and the collider's trigger flag are changed together by every method that switches
	/// state.
	/// </summary>
	private bool isEnabled = true;
	private float enableBlinkTimer;
	private Renderer myRenderer;
	private MyCharacterController player;
	private Collider2D myCollider2D;
	private Color blinkColor = Color.white;
	private bool updateColors = true;
	private bool activeBeatListening = true;
	public GameObject killerBlockOnEnable;
	private bool stopped;
	private Renderer killerblockRenderer;
	private Killer killerBlockKiller;
    public BeatListener optionalStopBeat;
	
	public void DisableColorUpdates(){
		updateColors = false;
	}
	void Start()
	{
		BeatListener beatListener = GetComponent<BeatListener> ();
		
		if (beatListener != null) 
		{
			beatListener.onBeat += OnBeat;
			beatListener.onReset += OnReset;
		} 

		player = Globals.player.GetComponent<MyCharacterController>();
		myRenderer = GetComponent<Renderer>();
		myCollider2D = GetComponent<Collider2D>();
		
		if(outlinePrefab){
			GameObject outline = GameObject.Instantiate(outlinePrefab) as GameObject;
			outline.transform.parent = transform;
			outline.transform.position = transform.position + new Vector3(0f, 0f, 2f);
			outline.transform.localScale = new Vector3(1f, 1f, 1f);
		}

        if(optionalStopBeat){
            optionalStopBeat.onBeat += OnStopBeat;
        }

		// Subscribed only when resetOnDeath is set; OnRespawn restores the start state without a
		// blink or collision test.
		if(resetOnDeath)
			player.Respawned += OnRespawn;

		// killer setup
		if(killerBlockOnEnable){
			killerblockRenderer = killerBlockOnEnable.GetComponent<Renderer>();
			killerBlockKiller = killerBlockOnEnable.GetComponent<Killer>();
		}

		// A block that starts disabled goes through DisableBlock, which shows the killer object;
		// otherwise the killer object starts hidden and disarmed.
		if(!startEnabled)
			DisableBlock();
		else{
			if(killerBlockOnEnable){
				killerblockRenderer.enabled = false;
				killerBlockKiller.SetKillerEnabled(false);
			}
		}

	}
    void OnStopBeat(){
        stopped = true;
    }
	void OnReset(){
		if(!startEnabled)
			DisableBlock();
		else
			EnableBlock(false);
		
	}
	
	void SetOffColor()
	{
		myRenderer.enabled = false;
	}
	
	void SetOnColor()
	{
		myRenderer.enabled = true;
    }

	void OnRespawn(){
		if(!startEnabled){
			isEnabled = false;
			myCollider2D.isTrigger = true;
			enableBlinkTimer = 0f;
			SetOffColor();
		}else{
			isEnabled = true;
			myCollider2D.isTrigger = false;
			enableBlinkTimer = 0f;
			SetOnColor();
		}
		if(killerBlockOnEnable){
			killerblockRenderer.enabled = !startEnabled;
			killerBlockKiller.SetKillerEnabled(!startEnabled);
		}
	}

	void PlaySound(AudioSource source){
		// The sound only plays when the main camera is within 30 units.
		float dist = (Camera.main.transform.position - transform.position).magnitude;
		if(dist < 30f)
			source.Play();
	}

	public void SetBlinkColor(Color color){
		blinkColor = color;
	}
	
	public void ActivateBeatListening(){
		activeBeatListening = true;
	}
	public void DeactivateBeatListening(){
		activeBeatListening = false;
	}

	public void OnBeat(){
		// Nothing here clears stopped, so after the stop beat the block keeps whatever state it
		// was in.
		if(!activeBeatListening || stopped)
			return;
	
		if(isEnabled){
			DisableBlock();
		}
		else{
			// Blocks paired with a killer object turn on without the blink.
			bool doBlink = killerBlockOnEnable == null;
			EnableBlock(doBlink);
		}
	}

	void TestForCollisionKill(){
		// do an immediate kill if the player is standing where the block would spawn
		// it's a simple test, but since we're just testing against a player and not 
		// mutliple enemies, this is ok
		float distX = Mathf.Abs(transform.position.x - Globals.player.transform.position.x);
		float distY = Mathf.Abs(transform.position.y - Globals.player.transform.position.y);
		// Y gets 0.1 extra tolerance: with killDist 1, a player 0.5 off in x and 1.05 off in y is
		// still killed.
		if(distX < killDist && distY < killDist + 0.1f){
			player.Kill();
		}
	}
	public void DoEnableBlock(){
		EnableBlock(true);
	}
	public void EnableBlock(bool doBlink){
		// The kill test runs before the collider becomes solid.
		if(collisionKillEnabled){
			TestForCollisionKill();
		}
		isEnabled = true;
		myCollider2D.isTrigger = false;
		SetOnColor();
		if(doBlink)
			enableBlinkTimer = enableBlinkTime;

		if(killerBlockOnEnable){
			killerblockRenderer.enabled = false;
			killerBlockKiller.SetKillerEnabled(false);
		}

	}
	public void DisableBlock(){
		isEnabled = false;
		myCollider2D.isTrigger = true;
		
		SetOffColor();
		// The timer is set here, but Update only fades it while the block is enabled.
		enableBlinkTimer = enableBlinkTime;

		if(killerBlockOnEnable){
			killerblockRenderer.enabled = true;
			killerBlockKiller.SetKillerEnabled(true);
		}
	}
	
	void Update()
	{
		// Example: enableBlinkTime 0.2 drained at 0.8 per second lasts 0.25 s. At a timer of 0.1
		// the lerp is 0.5, halfway between blinkColor and the block color; at 0 or below it is
		// fully the block color. Writing to sharedMaterial recolors every renderer using that
		// material.
		if(isEnabled && enableBlinkTimer > 0f && updateColors && killerBlockKiller == null){
			enableBlinkTimer -= Time.deltaTime * 0.8f;
			float blinkLerp = Mathf.InverseLerp(enableBlinkTime, 0f, enableBlinkTimer);
			Color c = Color.Lerp(blinkColor, Globals.colorChangeSystem.GetCurrentBlockColor(), blinkLerp);
			myRenderer.sharedMaterial.SetColor("_Color", c);
			myRenderer.sharedMaterial.SetColor("_Color2", c);

		}
	}
}
