/*
 * Runs the boss graphics as a small state machine: Update calls whatever delegate is stored in
 * myState, and each Set method swaps that delegate. The graphics first follow the boss cube with
 * the animation frozen. The cube's hit event starts the transform state, which plays the animation
 * after a delay and squashes a copy of the big form as it rotates. At three quarters of the clip,
 * the spread state moves the two children apart until spreadDistance is covered, and then calls
 * Finish. A player respawn returns everything to the initial state.
 */
using UnityEngine;

public class B16To8Gfx : BossGfx  {
	public BossCube bossCube;
	
	public float spreadDistance;
	public float spreadSpeed;
	public float waitToSpread = 1.0f;
	
	public GameObject leftChild;
	public GameObject rightChild;
	public GameObject targetBigForm;
	public GameObject copyBigForm;
	
	MyState myState;
	
	new Animation animation;
	
	float waitToSpreadTimer;
	
	void Start () {
		bossCube.hit += SetTransformState;
		SetInitialState();
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
		animation = GetComponent<Animation>();
	}
	
	void OnRespawned () {
		if (!gameObject.active) {
			return;
		}
		SetInitialState();
		animation.Rewind();
		animation.Play();
		EnableGfx(true);
		copyBigForm.transform.localRotation = Quaternion.identity;
		copyBigForm.transform.localScale = Vector3.one;
	}
	
	void SetInitialState () {
		myState = InitialState;
	}
	
	void InitialState () {
		transform.position = bossCube.transform.position;
		// InitialState runs every frame, so a speed of 0 is reapplied each time and keeps the clip
		// frozen until a hit sets it to 1.5.
		animation[GetComponent<Animation>().clip.name].speed = 0;
	}
	
	void SetTransformState (BossCube bossCube) {
		animation[GetComponent<Animation>().clip.name].speed = 1.5f;
		myState = TransformState;
		waitToSpreadTimer = 0;
	}
	
	void TransformState () {
		waitToSpreadTimer += Time.deltaTime;
		if (waitToSpreadTimer >= waitToSpread && !animation.isPlaying) {
			animation.Play();
		}
		
		copyBigForm.transform.rotation = targetBigForm.transform.rotation;
		float angle = targetBigForm.transform.localRotation.eulerAngles.x;
		// InverseLerp clamps, so an x angle of 45 gives frac 0.5 and an x scale of 0.75, while 90
		// or more gives frac 1 and a scale of 0.5.
		float frac = Mathf.InverseLerp(0,90,angle);
		Vector3 newScale = new Vector3(1,1,1);
		newScale.x = Mathf.Lerp(1,.5f, frac);
		copyBigForm.transform.localScale = newScale;
		
		// The gap between 1.0 and 0.99 stops the copy from toggling every frame when the angle
		// sits near 90.
		if (frac >= 1.0f && copyBigForm.active) {
			copyBigForm.SetActive(false);
		} else if (frac <= .99f && !copyBigForm.active) {
			copyBigForm.SetActive(true);
		}
		
		// For a 2 s clip, this fires once the clip time passes 1.5 s.
		if (animation[GetComponent<Animation>().clip.name].time > animation[animation.clip.name].length*.75f) {
			SetSpreadState();
		}
	}
	
	Vector3 leftSpreadStartPos;
	Vector3 rightSpreadStartPos;
	void SetSpreadState () {
		leftSpreadStartPos = leftChild.transform.position;
		rightSpreadStartPos = rightChild.transform.position;
		animation.Stop();
		currentSpreadDistance = 0;
		myState = SpreadState;
	}
	
	float currentSpreadDistance;
	void SpreadState () {
		float step = spreadSpeed*Time.deltaTime;
		leftChild.transform.position += Vector3.left*step;
		rightChild.transform.position += Vector3.right*step;
		currentSpreadDistance += step;
		// The total can overshoot spreadDistance by up to one frame's step. Clearing myState first
		// stops Update from running any state afterwards.
		if (currentSpreadDistance >= spreadDistance) {
			myState = null;
			Finish();
		}
	}
	

	// Update is called once per frame
	void Update () {
		if (myState != null) {
			myState();
		}
	}
	
	delegate void MyState();
}
