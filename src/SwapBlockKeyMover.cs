/*
 * Moves this object between four key positions on each beat, cycling through them after a delay of
 * four beats.
 */
using UnityEngine;

public class SwapBlockKeyMover : MonoBehaviour {
	public Transform keyDownRight;
	public Transform keyLeftCenter;
	public Transform keyLeftUp;
	public Transform keyRightUp;

	/// <summary>
	/// Starting at -4 leaves the object in place for beats 1 to 4. Beat 5 sees 0 and moves to
	/// keyDownRight. Beats 6, 7 and 8 go to the next three keys, then the counter wraps to 0 and
	/// the cycle repeats.
	/// </summary>
	int onBeatCounter = -4;

	void Start () {
	    GetComponent<BeatListener>().onBeat += OnBeat;
	}

	void OnBeat()
	{
		if (onBeatCounter == 0)
			this.transform.position = keyDownRight.position;
		else if (onBeatCounter == 1)
			this.transform.position = keyLeftCenter.position;
		else if (onBeatCounter == 2)
			this.transform.position = keyLeftUp.position;
		else if (onBeatCounter == 3)
			this.transform.position = keyRightUp.position;

		onBeatCounter++;
		if (onBeatCounter > 3) onBeatCounter = 0;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
