/*
 * On each beat moves keyTarget to the next transform in targets, wrapping to the start; since the
 * index starts at 0, the first beat goes to element 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyBeatMoveTarget : MonoBehaviour {
	public Transform keyTarget;
	public List<Transform> targets;

	int targetIndex;

	void Start () {
		GetComponent<BeatListener>().onBeat += OnBeatListener;
	}

	void OnBeatListener () {
		targetIndex++;

		if(targetIndex>=targets.Count)
			targetIndex = 0;

		keyTarget.position = targets[targetIndex].position;
	}

	void Update () {
		
	}
}
