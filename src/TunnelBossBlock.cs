/*
 * Drives a tunnel block from idle to entering the scene to attacking. EnterScene places it
 * off-screen and slides it to its start point, PreAttack tilts its graphics up, and Attack flies
 * it vertically until it raises finished. Update runs the current state and rewrites the graphics'
 * tilt from morph every frame.
 */
using UnityEngine;

public class TunnelBossBlock : MonoBehaviour {

	public delegate void TunnelBlockEvent(TunnelBossBlock block);
	public event TunnelBlockEvent finished;

	public Transform tunnelUpPos;
	public Transform tunnelDownPos;
	public Transform gfx;

	public float enterSceneSpeed = 6;
	public float attackSpeed = 6;

	enum MyState{
		idle, enterScene, attack
	}

	MyState myState;
	float attackTimer;

	Vector3 startScale;
	Rigidbody2D myRigidbody2D;

	float flySign;
	Vector3 targetPos;
	bool morphActive = false;
	float morph = 0;


	// Use this for initialization
	void Awake () {
		startScale = transform.localScale;
		myState = MyState.idle;
	}

	void Start()
	{
		myRigidbody2D = GetComponent<Rigidbody2D>();
	}
	
	// Update is called once per frame
	void Update () {
		UpdateMorph();
		switch (myState){
		case MyState.idle:
			break;
		case MyState.attack: {
				AttackState();
			}
			break;
		case MyState.enterScene: {
				EnterSceneState();
			}
			break;
		default:
			break;
		}
	}

	public float GetFlySign()
	{
		return flySign;
	}

	public void EnterScene(float xCoord, float flySign)
	{
		gameObject.SetActive(true);
		myState = MyState.enterScene;
		morph = 0;

		Vector3 newRot = new Vector3(0, 0, 180);
		// A negative sign starts the block 4 units above the top position and flipped 180 degrees;
		// zero or a positive sign starts it 4 units below the bottom.
		if (flySign < 0){
			targetPos = new Vector3(xCoord, tunnelUpPos.position.y, 0);
			transform.position = targetPos + Vector3.up * 4f;
			newRot.z = 180;
		}
		else {
			targetPos = new Vector3(xCoord, tunnelDownPos.position.y, 0);
			transform.position = targetPos - Vector3.up * 4f;
			newRot.z = 0;
		}
		transform.localRotation = Quaternion.Euler(newRot);
		this.flySign = flySign;

	}

	void EnterSceneState()
	{
		transform.position = Vector3.MoveTowards(transform.position, targetPos, enterSceneSpeed * Time.deltaTime);
	}

	public void Reset()
	{
		morphActive = false;
		morph = 0;
		gfx.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
	}

	public void PreAttack()
	{
		morphActive = true;
		morph = 0;
	}

	public void Attack()
	{
		myState = MyState.attack;
		attackTimer = 0;
		transform.localScale = startScale;
	}

	void AttackState()
	{
		transform.position = transform.position + new Vector3(0, flySign * attackSpeed * Time.deltaTime, 0);

		attackTimer += Time.deltaTime;

		// At the default speed of 6, the block has covered 16.5 units by now. Zeroing morph tilts
		// the graphics back to 90 degrees.
		if (attackTimer > 2.75f){
			if (finished != null){
				finished(this);
			}
			morph = 0;
			myState = MyState.idle;
		}
	}

	void UpdateMorph()
	{
		if (morphActive){
			// Morph rises from 0 to 1 in a third of a second, turning the graphics from 90 to 0
			// degrees on x.
			morph += Time.deltaTime * 3f;
			if (morph > 1){
				morph = 1;
				morphActive = false;
			}
		}
		var rot = gfx.localRotation.eulerAngles;

		rot.x = Mathf.Lerp(90f, 0f, morph);

		gfx.transform.localRotation = Quaternion.Euler(rot);
	}
}
