/*
 * Fades a killer object in and then moves this object toward a target pivot. A delegate state
 * machine drives it, and FixedUpdate calls the current state on each physics step. OnStartKiller
 * starts the fade only when no state is set. OnResume skips the fade and moves at full colour at
 * once. The stop and turn-off handlers clear the state so that FixedUpdate does nothing.
 */
using UnityEngine;

public class ChaseKiller : MonoBehaviour
{
	private delegate void MyState();

	public GameObject killer;

	public GameObject targetPivot;

	public float startTime = 1f;

	public float moveSpeed = 2f;

	public bool turnOffAtDestination = true;

	private float timer;

	private Color startColor;

	private Color activatedColor;

	private MyState currentState;

	private void Start()
	{
		// The killer starts hidden. Its material colour is kept as the activated colour, and a
		// fully transparent copy of it becomes the start colour.
		killer.active = false;
		activatedColor = killer.GetComponent<Renderer>().material.color;
		startColor = activatedColor;
		startColor.a = 0f;
		killer.GetComponent<Renderer>().material.color = startColor;
	}

	private void Update()
	{
	}

	private void OnStartKiller()
	{
		// Ignored while any state runs, so a second start does not restart the fade.
		if (currentState == null)
		{
			timer = startTime;
			killer.active = true;
			currentState = StartingState;
		}
	}

	private void OnResume()
	{
		timer = 0f;
		killer.active = true;
		currentState = MovingState;
		killer.GetComponent<Renderer>().material.color = activatedColor;
	}

	private void OnStopMovement()
	{
		currentState = null;
	}

	private void OnTurnOffKiller()
	{
		currentState = null;
		killer.active = false;
		killer.GetComponent<Renderer>().material.color = startColor;
	}

	private void StartingState()
	{
		timer = Mathf.Max(0f, timer - Time.deltaTime);
		// Example: with startTime 1 and 0.25 s left, fadeFrac is 0.75, three quarters of the way
		// from transparent to full colour.
		float fadeFrac = 1f - timer / startTime;
		killer.GetComponent<Renderer>().material.color = Color.Lerp(startColor, activatedColor, fadeFrac);
		if (fadeFrac >= 1f)
		{
			currentState = MovingState;
		}
	}

	private void MovingState()
	{
		Vector3 toTarget = targetPivot.transform.position - base.transform.position;
		float magnitude = toTarget.magnitude;
		float step = moveSpeed * Time.deltaTime;
		// The last step is clamped to the remaining distance so the object lands exactly on the
		// pivot. When turnOffAtDestination is set, OnTurnOffKiller clears the state again after
		// DoneState was chosen.
		if (step > magnitude)
		{
			step = magnitude;
			currentState = DoneState;
			if (turnOffAtDestination)
			{
				OnTurnOffKiller();
			}
		}
		Vector3 newPos = base.transform.position + toTarget.normalized * step;
		// With a Rigidbody the move goes through physics; otherwise the transform is set directly.
		if (GetComponent<Rigidbody>())
		{
			GetComponent<Rigidbody>().MovePosition(newPos);
		}
		else
		{
			base.transform.position = newPos;
		}
	}

	private void DoneState()
	{
	}

	private void FixedUpdate()
	{
		if (currentState != null)
		{
			currentState();
		}
	}
}
