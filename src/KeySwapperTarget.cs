/*
 * Steers a key's target toward whichever of two swappers is enabled, preferring swapper2. It stays
 * inactive until the player comes within 2 units of the key in x, unless startActive is set. Each
 * physics step sets swapper depths, mutes both swap sounds while the key is carried or used, and
 * plays swap1 or swap2 when swapper1 changes state.
 */
using UnityEngine;

public class KeySwapperTarget : MonoBehaviour {
	public GateKey key;
	public Transform keyTarget;
	public Swapper swapper1;
	public Swapper swapper2;
	public AudioSource swap1,swap2;
	public bool startActive;
	public float moveSpeed = 16f;

	bool isActive;
	bool swapper1Enabled = true;

	void Start () {
		MyCharacterController charController = Globals.player.GetComponent<MyCharacterController>();
		charController.Respawned += PlayerRespawned;

		if(startActive)
			isActive = true;
	}

	void PlayerRespawned () {
		if(!isActive)
			return;

		Vector3 startPos = swapper1.transform.position;
		startPos.z = 0f;
		keyTarget.transform.position = startPos;
		swapper1Enabled = true;

		// Respawn sends the target back to swapper1, and also the key unless a savepoint exists or
		// the key is in use.
		if(isActive == true && key.GetLatestSavepointActivated() == null && !key.IsKeyInUse()) {
			key.transform.position = startPos;
		}
	}

	void UpdateSwapperDepths () {
		// Disabled swappers sit at z -2 while the key is free and move back to z 5 once it is
		// collected.
		float keyOnDepth = -2f;
		
		if(key.IsKeyCollected())
		{
			keyOnDepth = 5f;
		}
		
		
		Vector3 p1 = swapper1.animationObject.transform.position;
		
		if(swapper1.IsEnabled())
			p1.z = -2;
		else
			p1.z = keyOnDepth;
		
		swapper1.animationObject.transform.position = p1;
		
		
		Vector3 p2 = swapper2.animationObject.transform.position;
		
		if(swapper2.IsEnabled())
			p2.z = -2;
		else
			p2.z = keyOnDepth;
		
		swapper2.animationObject.transform.position = p2;
		
	}

	void Update () {
		if(isActive)
		{
			Vector3 target = swapper1.transform.position;
			
			if(swapper2.IsEnabled())
				target = swapper2.transform.position;
			
			target.z = 0f;
			
			keyTarget.transform.position = Vector3.MoveTowards(keyTarget.transform.position, target, moveSpeed*Time.deltaTime);
		}
	}

	void FixedUpdate () {
		UpdateSwapperDepths();
		
		if(key.IsKeyCollected() || key.IsKeyInUse()) {
			key.overridedMinimumIdleSpeed = 0f;

			// swap1's mute flag stands for both sounds, so they toggle only on a change.
			if(!swap1.mute)
			{
				swap1.mute = true;
				swap2.mute = true;
			}
		}
		else {
			if(swap1.mute)
			{
				swap1.mute = false;
				swap2.mute = false;
			}
		}
		
		if(!isActive) {
			if(Mathf.Abs(key.transform.position.x - Globals.player.transform.position.x)<2f) {
				isActive = true;
				// Disabling GateKey's own respawn move leaves PlayerRespawned here in charge of
				// where the key reappears.
				key.DisableRespawnPositioning();
				key.idleTarget = keyTarget.gameObject;
				swap1.Play();
				swapper1Enabled = true;
			}
			
			return;
		}
		
		// swapper1Enabled remembers the last state, so each sound plays once per change and not
		// every step.
		if(swapper1.IsEnabled()) {
			if(!swapper1Enabled)
			{
				swap1.Play();
			}
			
			swapper1Enabled = true;
		}
		else
		{
			if(swapper1Enabled)
			{
				swap2.Play();
			}
			
			swapper1Enabled = false;
		}
	}
	
}
