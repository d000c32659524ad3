/*
 * Moves this block through its target list in order at moveSpeed via its Rigidbody. After the last
 * target it returns itself to the TransportSystem's free pool and deactivates. StartTransportation
 * restarts from the first target.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransportBlock : MonoBehaviour
{
	public TransportSystem transportSystem;

	public List<GameObject> targets = new List<GameObject>();

	public float moveSpeed = 2f;

	private int currentTarget;

	private bool isActive;

	private void Awake()
	{
	}

	public void StartTransportation()
	{
		isActive = true;
		currentTarget = 0;
	}

	private void FixedUpdate()
	{
		if (!isActive)
		{
			return;
		}
		Vector3 toTarget = targets[currentTarget].transform.position - base.transform.position;
		float magnitude = toTarget.magnitude;
		float step = Time.fixedDeltaTime * moveSpeed;
		// Within one step of the target, the next target is selected and the step is clamped so
		// the block reaches the current target exactly.
		if (step >= magnitude)
		{
			currentTarget++;
			if (currentTarget >= targets.Count)
			{
				transportSystem.AddFreeBlock(base.gameObject);
				isActive = false;
				base.gameObject.SetActive(false);
			}
			step = magnitude;
		}
		GetComponent<Rigidbody>().MovePosition(base.transform.position + toTarget.normalized * step);
	}
}
