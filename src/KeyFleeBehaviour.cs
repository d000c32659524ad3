/*
 * Puts the key's idle target on the first path node and runs a delegate state machine from
 * FixedUpdate. When the player comes within startDistance the target runs along the path at 7
 * units per second, waits at any pause node until the player approaches again, and stops at the
 * end.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyFleeBehaviour : MonoBehaviour {
	public GateKey key;
	public GameObject keyTarget;
	public List<Transform> path;
	public List<Transform> pauseNodes;
	public float startDistance;

	int pathIndex;
	
	
	delegate void MyState();
	
	MyState myState;

	void Start () {
		keyTarget.transform.position = path[0].position;
		key.idleTarget = keyTarget;

		myState = IdleState;
	}

	void IdleState () {
		Vector3 diff = Globals.player.transform.position - keyTarget.transform.position;

		float sqrDistance = diff.sqrMagnitude;

		if(sqrDistance <= startDistance*startDistance) {
			myState = FleeState;
		}
	}

	void FleeState () {
		Vector3 diff = path[pathIndex].position - keyTarget.transform.position;
		
		float sqrDistance = diff.sqrMagnitude;

		float fleeSpeed = 7.0f;

		keyTarget.transform.position = Vector3.MoveTowards(keyTarget.transform.position, path[pathIndex].position, fleeSpeed*Time.deltaTime);

		// A node counts as reached within 0.05 units (0.0025 squared); the pause check then looks
		// at the node just reached.
		if(sqrDistance <= 0.0025000002f) {
			pathIndex++;

			if(pathIndex >= path.Count) {
				myState = ReachedEndTargetState;
			}
			else if(pauseNodes.Contains(path[pathIndex-1])) {
				myState = IdleState;
			}
		}
	}

	void ReachedEndTargetState () {

	}

	void FixedUpdate () {
		if(myState!=null)
			 myState();
	}
}
