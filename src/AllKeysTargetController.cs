using UnityEngine;
using System.Collections.Generic;

//Gets all keys in child and sets each key's target speed to this script's speed value
public class AllKeysTargetController : MonoBehaviour 
{
	public float moveSpeed = 3.0f;
	public float minimumSpeed = 0.5f;

	private List<GateKey> keys = new List<GateKey>();

	private int index = 0;
	
	void Start () 
	{
		GateKey[] allKeys = gameObject.GetComponentsInChildren<GateKey>();

		foreach (GateKey key in allKeys)
		{
			keys.Add(key);
			key.overridedMoveSpeed = moveSpeed;
			key.overridedMinimumIdleSpeed = minimumSpeed;

			// Each key's idle target is pinned at the key's own starting position.
			key.idleTarget.transform.position = key.transform.position;
		}
	}
}
