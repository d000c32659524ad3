/*
 * Moves the enemy cube through a state machine stepped in Update. It idles until EnterScene, rises
 * to the attack row, chases the player's x between clamping markers, dashes vertically on attack
 * beats and finally trails the player. Pre-attack beats freeze the chase, set the rotation from
 * the player's side and start the morph that tilts gfx. Attack beats raise the attack event with
 * the current count. A respawn puts the cube back at its start position, idle, with the count
 * cleared.
 */
using UnityEngine;

/// <summary>
/// The enemy cube of the finale. It enters, chases the player horizontally and strikes vertically
/// on the beat. After its eleventh attack it reports blockFinished.
/// </summary>
public class TunnelBossEvilBlock : MonoBehaviour {
	
	public Transform leftUpPos;
	public Transform rightDownPos;
	public BeatListener attackListener;
	public BeatListener attackListener2;
	public BeatListener preAttackListener;
	public BeatListener preAttackListener2;

	public GameObject normalLeft;
	public GameObject normalRight;

	public GameObject tightLeft;
	public GameObject tightRight;

	public AudioSource attackSound;

	public Transform gfx;

	public Transform tunnelTopPos;

	private Vector3 startPos;
	private Vector3 targetPos;

	private MyCharacterController player;
	private Rigidbody2D myRigidbody2D;

	private MyState myState;
	/// <summary>
	/// Counts attacks made since start or respawn; Attack reads it before it is incremented.
	/// </summary>
	private int attackIndex = 0;
	private bool preAttackActive = false;
	private bool introCompleted = false;
	private float preAttackTimer = 0;
	private float chasePlayerTimer = 0;

	private float endDistanceToPlayer = 0;

	private bool isInAttackState = false;
	/// <summary>
	/// morph runs from 0 to 1 and sets the gfx tilt, from 90 degrees about x at 0 to upright at 1.
	/// morphSign picks whether morph grows (1) or shrinks (-1) outside attacks.
	/// </summary>
	private float morph = 0;
	private float morphSign = -1f;

	enum MyState {
		idle,
		enterScene,
		chasePlayer,
		attack,
		end
	}

	public delegate void TunnelBossEvilBlockEvent();
	public event TunnelBossEvilBlockEvent blockFinished;

	public delegate void EvilCubeAttackEvent(int attackIndex);
	public event EvilCubeAttackEvent attack;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		attackListener.onBeat += OnAttackBeat;
		attackListener2.onBeat += OnAttackBeat2;
		preAttackListener.onBeat += OnPreAttackBeat;
		preAttackListener2.onBeat += OnPreAttackBeat2;
		player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawned;
		myRigidbody2D = GetComponent<Rigidbody2D>();
		myState = MyState.idle;
	}

	void OnRespawned() {
		transform.position = startPos;
		attackIndex = 0;
		morphSign = -1f;
		myState = MyState.idle;
		if(introCompleted) {
			attackIndex = 0;
		}
	}

	/// <summary>
	/// Strikes only while chasing, or while entering once within 0.1 units of the attack row
	/// height. Each strike increments the count and releases the chase freeze.
	/// </summary>
	void OnAttackBeat() {
		bool attackNow = false;
		if(myState == MyState.chasePlayer) {
			attackNow = true;
		}
		if(myState == MyState.enterScene) {
			if(Mathf.Abs(transform.position.y - targetPos.y) < 0.1f) {
				attackNow = true;
			}
		}
		if(attackNow) {
			Attack();
			attackIndex++;
			preAttackActive = false;
		}
	}

	void OnAttackBeat2() {

	}

	void OnPreAttackBeat() {
		// && binds tighter than ||, so the height check applies only to the enterScene case.
		if(myState == MyState.chasePlayer || myState == MyState.enterScene && Mathf.Abs(transform.position.y - targetPos.y) < 0.1f) {
			preAttackActive = true;
			morphSign = 1;
			// Rotation is 0 when the player is above the cube and 180 otherwise.
			if(transform.position.y < player.transform.position.y) {
				Vector3 rot = new Vector3(0, 0, 0);
				transform.localRotation = Quaternion.Euler(rot);
			} else {
				Vector3 rot = new Vector3(0, 0, 180);
				transform.localRotation = Quaternion.Euler(rot);
			}

		}
	}

	public void IntroCompleted() {
		introCompleted = true;
	}

	void OnPreAttackBeat2() {
		
	}

	public void EnterScene() {
		myState = MyState.enterScene;
		// Entry keeps the start x and moves only vertically to leftUpPos height, at 2 units per
		// second.
		targetPos = startPos;
		targetPos.y = leftUpPos.position.y;
	}

	private void EnterSceneState() {
		Vector3 pos = transform.position;
		pos = Vector3.MoveTowards(pos, targetPos, 2f * Time.deltaTime);
		transform.position = pos;
	}

	void ChasePlayerState() {
		if(preAttackActive) {
			return;
		}
		chasePlayerTimer += Time.deltaTime;
		Vector3 pos = transform.position;
		// Speed goes from 3 at no horizontal gap to 7 at a gap of 3 or more, and ramps up from
		// zero over 0.5 s after each attack. For example, a gap of 1.5 at 0.25 s gives 5 × 0.5 =
		// 2.5 units per second.
		float speed = Mathf.Lerp(3f, 7f, Mathf.InverseLerp(0f, 3f, Mathf.Abs(pos.x - player.transform.position.x)));
		speed *= Mathf.InverseLerp(0f, 1f, chasePlayerTimer * 2);
		targetPos = pos;
		targetPos.x = Globals.player.transform.position.x;

		// Above a tight marker's height, a target past that marker is clamped to it; otherwise the
		// normal marker limits it.
		if(pos.y > tightLeft.transform.position.y && targetPos.x < tightLeft.transform.position.x) {
			targetPos.x = tightLeft.transform.position.x;
		} else {
			if(targetPos.x < normalLeft.transform.position.x) {
				targetPos.x = normalLeft.transform.position.x;
			}
		}
		if(pos.y > tightRight.transform.position.y && targetPos.x > tightRight.transform.position.x) {
			targetPos.x = tightRight.transform.position.x;
		} else {
			if(targetPos.x > normalRight.transform.position.x) {
				targetPos.x = normalRight.transform.position.x;
			}
		}

		pos = Vector3.MoveTowards(pos, targetPos, speed * Time.deltaTime);
		transform.position = pos;
	}

	void Attack() {
		attackSound.Play();
		preAttackTimer = 0;
		// attack is invoked without a null check, so it needs a subscriber before the first
		// strike.
		attack(attackIndex);

		// Downward strikes go to rightDownPos height, or 10 units lower from index 10. If the
		// player is above, the strike goes up to leftUpPos height instead. x is kept, so the dash
		// is purely vertical.
		if(attackIndex >= 10) {
			targetPos = rightDownPos.position + Vector3.down * 10f;
		} else {
			targetPos = rightDownPos.position;
		}
		if(transform.position.y < player.transform.position.y) {
			targetPos = leftUpPos.transform.position;
		}
		targetPos.x = transform.position.x;

		myState = MyState.attack;
		isInAttackState = true;
	}

	private void AttackState() {
		Vector3 pos = transform.position;
		pos = Vector3.MoveTowards(pos, targetPos, 35f * Time.deltaTime);
		transform.position = pos;
		float dist = Mathf.Abs(pos.y - targetPos.y);
		// morph falls from 1 to 0 over the last 3 units of travel; for example, 1.5 units away
		// gives 1 - 0.5 = 0.5.
		morph = 1f - Mathf.InverseLerp(3f, 0f, dist);
		if(dist <= 0f) {
			// attackIndex is incremented after Attack, so this holds on the eleventh strike (index
			// 10).
			if(attackIndex >= 11) {
				// blockFinished fires only with a subscriber and a living player. The cube enters
				// the end state either way and keeps its current vertical gap to the player.
				if(blockFinished != null && !player.IsDead()) {
					blockFinished();
				}
				myState = MyState.end;
				isInAttackState = false;
				endDistanceToPlayer = Mathf.Abs(transform.position.y - player.transform.position.y);
			} else {
				morphSign = -1f;
				myState = MyState.chasePlayer;
				isInAttackState = false;
			}
			// Reset so the next chase ramps its speed up from zero again.
			chasePlayerTimer = 0;
		}
	}

	void EndState() {
		Vector3 pos = transform.position;
		targetPos.x = pos.x;
		targetPos.y = player.transform.position.y + endDistanceToPlayer;
		float dist = Mathf.Abs(pos.x - targetPos.x);

		// targetPos.x was just set to the current x, so dist is 0, t is 1 and the speed works out
		// to 3 units per second.
		float t = Mathf.InverseLerp(30f, 0f, dist);
		float speed = Mathf.Lerp(0.25f, 3, t) * Mathf.Pow(t, 0.5f);

		pos = Vector3.MoveTowards(pos, targetPos, speed * Time.deltaTime);
		transform.position = pos;
	}

	void UpdateMorph() {
		// Outside attacks, morph rises at 3 per second to 1 or falls at 6 per second to 0; during
		// attacks AttackState sets it from distance.
		if(!isInAttackState) {
			if(morphSign > 0) {
				morph = Mathf.Min(1, morph + Time.deltaTime * 3);
			} else {
				morph = Mathf.Max(0, morph - Time.deltaTime * 6);
			}
		}
		Vector3 rot = gfx.localRotation.eulerAngles;
		rot.x = Mathf.Lerp(90, 0, morph);
		gfx.transform.localRotation = Quaternion.Euler(rot);
	}
	
	// Update is called once per frame
	void Update () {
		UpdateMorph();

		if(preAttackActive) {
			preAttackTimer += Time.deltaTime;
		}
		switch(myState) {
		case MyState.idle:
			break;
		case MyState.attack:
			AttackState();
			break;
		case MyState.chasePlayer:
			ChasePlayerState();
			break;
		case MyState.end:
			EndState();
			break;
		case MyState.enterScene:
			EnterSceneState();
			break;
		default:
			break;
		}
	}
}
