/*
 * Moves the snake to the target's position on every beat of the listener on this object.
 */
using UnityEngine;

public class MoveSnakeAwayOnBeat : MonoBehaviour {

	public Transform snake;

	public Transform moveAwayTarget;

	void Start () {
	    GetComponent<BeatListener>().onBeat += OnBeat;
	}

	void OnBeat()
	{
		snake.position = moveAwayTarget.position;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
