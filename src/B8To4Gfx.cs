/*
 * Drives the next boss form through the same delegate state machine, but stays hidden until the
 * previous BossGfx raises transformFinished. SetInitialState then moves itself and the cube to
 * startPos, enables the graphics and whitens the cube material. After that, each frame follows the
 * cube with z held at -3. A cube hit turns the material black and starts the transform state. That
 * state plays the clip after waitToSpread and mirrors the child poses onto the cube copies. Past
 * half the clip it hides one renderer, and at 95% it stops and calls Finish. A respawn hides the
 * graphics and rewinds the clip, frozen.
 */
using UnityEngine;

public class B8To4Gfx : BossGfx {
	public BossCube bossCube;
	public BossGfx previousBossGfx;
	
	public Transform startPos;
	public float spreadDistance;
	public float spreadSpeed;
	public float waitToSpread = 1.0f;
	
	public GameObject leftChild;
	public GameObject rightChild;
	public GameObject leftCubeCopy;
	public GameObject rightCubeCopy;
	public GameObject disableThisDuringTransform;
	
	MyState myState;
	
	new Animation animation;
	
	float waitToSpreadTimer;
	
	void Start () {
		bossCube.hit += SetTransformState;
		previousBossGfx.transformFinished += SetInitialState;
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
		EnableGfx(false);
		animation = GetComponent<Animation>();
	}
	
	void OnRespawned () {
		if (!gameObject.active) {
			return;
		}
		EnableGfx(false);
		animation.Rewind();
		animation.Play();
		// Playing and then setting speed to 0 leaves the clip posed on its first frame until
		// SetTransformState sets the speed to 1.5.
		animation[animation.clip.name].speed = 0;
		disableThisDuringTransform.GetComponent<Renderer>().enabled = true;
		bossCube.GetUniqueMaterial().color = Color.white;
	}
	
	void SetInitialState () {
		transform.position = startPos.transform.position;
		bossCube.transform.position = startPos.transform.position;
		Enable();
		
		bossCube.GetUniqueMaterial().color = Color.white;
		
		myState = InitialState;
	}
	
	void InitialState () {
		Vector3 pos = bossCube.transform.position;
		pos.z = -3;
		transform.position = pos;
	}
	
	void SetTransformState (BossCube bossCube) {
		animation[animation.clip.name].speed = 1.5f;
		// The boss material turns black for the whole transform; OnRespawned and SetInitialState
		// restore it to white.
		bossCube.GetUniqueMaterial().color = Color.black;
		myState = TransformState;
		waitToSpreadTimer = 0;
	}
	
	void TransformState () {
		waitToSpreadTimer += Time.deltaTime;
		if (waitToSpreadTimer >= waitToSpread && !animation.isPlaying) {
			animation.Play();
		}
		UpdateCubeCopies();
		
		// Once past half the clip, the renderer is hidden for the rest of the transform; only
		// OnRespawned turns it back on.
		if (animation[animation.clip.name].time > animation[animation.clip.name].length*.5f) {
			disableThisDuringTransform.GetComponent<Renderer>().enabled = false;
		}
		
		// For a 2 s clip, this ends at 1.9 s. myState is cleared before Stop and Finish, so this
		// state never runs again.
		if (animation[animation.clip.name].time >= animation[animation.clip.name].length*.95f) {
			myState = null;
			animation.Stop();
			Finish();
		}
	}
	
	/// <summary>
	/// Only x is scaled: a child at local x 0.5 with a spreadDistance of 4 puts its copy at x 2,
	/// with y, z and rotation copied unchanged.
	/// </summary>
	void UpdateCubeCopies () {
		Vector3 pos = leftChild.transform.localPosition;
		pos.x *= spreadDistance;
		leftCubeCopy.transform.localPosition = pos;
		leftCubeCopy.transform.localRotation = leftChild.transform.localRotation;
		
		pos = rightChild.transform.localPosition;
		pos.x *= spreadDistance;
		rightCubeCopy.transform.localPosition = pos;
		rightCubeCopy.transform.localRotation = rightChild.transform.localRotation;
	}

	// Update is called once per frame
	void Update () {
		if (myState != null) {
			myState();
		}
	}
	
	delegate void MyState();
}
