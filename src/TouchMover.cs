/*
 * Moves a Rigidbody platform between two targets. While the player stands on it, it moves toward
 * target2; otherwise, after a half-second pause, it moves back to target1. FixedUpdate updates the
 * state, then moves, then clears the touching flag, which OnCollisionStay sets again during the
 * physics step, so contact must be reported on every step. Update blends the platform graphic and
 * an inverted overlay between the global block colour and this object's colour. A reset from the
 * BeatListener puts the platform back at target1, moving down.
 */
using UnityEngine;

public class TouchMover : MonoBehaviour
{
	private enum MyState
	{
		moveUp,
		moveDown
	}

	public float moveSpeed = 3f;

	public GameObject objectToMove;

	public Renderer objectToMoveGfx;

	public GameObject gfxHorizontal;

	public GameObject gfxVertical;

	public GameObject target1;

	public GameObject target2;

	private Vector3 moveStartPos;

	private float timeToReachTarget;

	private float timer;

	private int currentTargetId = 1;

	private Color readyColor;

	private GameObject gfx;

	private float targetColorBlend;

	private float colorBlend;

	private float stateTimer;

	private MyState myState = MyState.moveDown;

	private bool playerIsTouching;

	private void Start()
	{
		BeatListener beatListener = GetComponent<BeatListener>();
		if (beatListener)
		{
			beatListener.onBeat += OnBeat;
			beatListener.onReset += Reset;
		}
		base.transform.position = target1.transform.position;
		if (objectToMove == null)
		{
			objectToMove = base.gameObject;
		}
		// The parent's up direction nearly perpendicular to world right (|dot| ≤ 0.1) selects the
		// horizontal graphic. For example, parent up equal to world up gives a dot of 0, so
		// horizontal.
		if (Mathf.Abs(Vector3.Dot(base.transform.parent.up, Vector3.right)) <= 0.1f)
		{
			gfx = gfxHorizontal;
		}
		else
		{
			gfx = gfxVertical;
		}
		if (gfx)
		{
			Renderer[] gfxRenderers = gfx.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < gfxRenderers.Length; i++)
			{
				gfxRenderers[i].enabled = true;
			}
		}
	}

	private void Reset()
	{
		timer = 0f;
		objectToMove.transform.position = target1.transform.position;
		myState = MyState.moveDown;
		currentTargetId = 1;
		timeToReachTarget = 0f;
	}

	private void OnBeat()
	{
	}

	private void Update()
	{
		// The target blend drops to 0 only after 0.5 s in moveDown. colorBlend moves toward it at
		// 5 per second, so a full swing takes 0.2 s, clamped to 0..1.
		if (myState == MyState.moveDown && stateTimer > 0.5f)
		{
			targetColorBlend = 0f;
		}
		else
		{
			targetColorBlend = 1f;
		}
		if (Mathf.Abs(targetColorBlend - colorBlend) > 0f)
		{
			colorBlend = Mathf.Clamp(colorBlend + Mathf.Sign(targetColorBlend - colorBlend) * Time.deltaTime * 5f, 0f, 1f);
		}
		// A blend of 0 shows the global block colour, and 1 shows this renderer's colour.
		Color blockColor = Color.Lerp(Globals.colorChangeSystem.GetCurrentBlockColor(), GetComponent<Renderer>().material.color, colorBlend);
		objectToMoveGfx.material.SetColor("_Color", blockColor);
		Color invertedColor = GetComponent<Renderer>().material.color;
		invertedColor.r = 1f - GetComponent<Renderer>().material.color.r;
		invertedColor.g = 1f - GetComponent<Renderer>().material.color.g;
		invertedColor.b = 1f - GetComponent<Renderer>().material.color.b;
		Color overlayColor = Color.Lerp(Globals.colorChangeSystem.GetCurrentBlockColor(), invertedColor, colorBlend);
		// The overlay alpha is scaled to between 10 and 11 percent of the blended alpha.
		overlayColor.a *= Mathf.Lerp(0.1f, 0.11f, colorBlend);
		if (gfx)
		{
			Renderer[] gfxRenderers = gfx.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < gfxRenderers.Length; i++)
			{
				gfxRenderers[i].material.color = overlayColor;
			}
		}
	}

	private void UpdateMove()
	{
		// No movement during the first 0.5 s of moveDown, while moveUp moves at once. The step is
		// moveSpeed × fixedDeltaTime, and MoveTowards does not overshoot.
		if (myState != MyState.moveDown || !(stateTimer < 0.5f))
		{
			Vector3 position = base.transform.position;
			Vector3 targetPosition = target1.transform.position;
			if (myState == MyState.moveUp)
			{
				targetPosition = target2.transform.position;
			}
			position = Vector3.MoveTowards(position, targetPosition, moveSpeed * Time.fixedDeltaTime);
			GetComponent<Rigidbody>().MovePosition(position);
		}
	}

	private void UpdateState()
	{
		if (myState == MyState.moveDown && playerIsTouching)
		{
			myState = MyState.moveUp;
			stateTimer = 0f;
		}
		else if (myState == MyState.moveUp && !playerIsTouching)
		{
			myState = MyState.moveDown;
			stateTimer = 0f;
		}
	}

	private void FixedUpdate()
	{
		UpdateState();
		UpdateMove();
		// Cleared after use, so the flag reflects only the contacts reported in the latest physics
		// step.
		stateTimer += Time.deltaTime;
		playerIsTouching = false;
	}

	private void OnCollisionStay(Collision coll)
	{
		MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
		// Counts only when the player is above this object's pivot and the collider's parent is
		// the player object.
		if (player.transform.position.y > base.transform.position.y && coll.collider.transform.parent.gameObject == Globals.player)
		{
			playerIsTouching = true;
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawLine(target1.transform.position, target2.transform.position);
	}
}
